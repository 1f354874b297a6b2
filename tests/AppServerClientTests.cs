/*
 * Checks AppServerClient end to end against a real server process that StandIn starts, with one
 * process shared by every test in the class. Each test connects, usually logs in through
 * StandIn.LoggedIn, prepares data with EjecutarSQL through the Sql helper, and compares what the
 * client gives back with the values the server should produce. The last test runs its own process
 * so that it can kill and restart it without disturbing the others.
 */
using System;
using System.Runtime.InteropServices;
using AppServerBridge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The database lives as long as the shared process, so tables made in one test stay for the
    /// next, which is why each test creates a table under its own name.
    /// </summary>
    public class AppServerClientTests : IClassFixture<StandIn>
    {
        private readonly StandIn server;

        public AppServerClientTests(StandIn server)
        {
            this.server = server;
        }

        private static object[] Sql(AppServerClient client, params object[] statement)
        {
            // Asserting 0 here makes a failing setup statement fail the test at that point rather
            // than as a later, less clear mismatch.
            Assert.Equal(0, client.EjecutarSQL(statement, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLoginGivesTheUserBackAndRefusesAnEmptyOne()
        {
            using AppServerClient client = server.Connect();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
        }

        [Fact]
        public void DataProvidersReadWhatTheServerHolds()
        {
            using AppServerClient client = server.LoggedIn();
            Sql(client, "CREATE TABLE LECTURA (codigo, nombre)");
            Sql(client, "INSERT INTO LECTURA VALUES (?, ?), (?, ?), (?, ?)", 1, "a", 2, "b", 3, "c");
            object parameters = DBNull.Value, owner = null;
            // With no command text the provider name alone selects the whole table, and Count 2
            // stops after two of the three rows; integers come back as 64-bit, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, client.AS_GetRecords("LECTURA", 2, out int recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal(2, recsOut);
            parameters = new object[] { 3 };
            // A command text replaces the whole-table query, and its one parameter binds to the ?,
            // so codigo 3 gives only "c".
            Assert.Equal(new object[] { new object[] { "c" } }, client.AS_GetRecords("LECTURA", -1, out recsOut, 0, "SELECT nombre FROM LECTURA WHERE codigo = ?", ref parameters, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Contains("LECTURA", ((string)client.AS_GetProviderNames()).Split(','));
            // Column names come back in the order the table declared them.
            Assert.Equal(new object[] { "codigo", "nombre" }, client.AS_GetParams("LECTURA", ref owner));
            // Rows are matched on the first column: 2 finds the second row, while 9 finds none and
            // gives null.
            Assert.Equal(new object[] { 2L, "b" }, client.AS_RowRequest("LECTURA", 2, 0, ref owner));
            Assert.Null(client.AS_RowRequest("LECTURA", 9, 0, ref owner));
            Assert.Equal(new object[] { "x", 5 }, client.AS_DataRequest("LECTURA", new object[] { "x", 5 }));
        }

        [Fact]
        public void DataProvidersWriteRows()
        {
            using AppServerClient client = server.LoggedIn();
            Sql(client, "CREATE TABLE ESCRITURA (codigo, nombre)");
            object owner = null;
            // The client is expected to give DBNull.Value here, not null.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("ESCRITURA", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, Sql(client, "SELECT * FROM ESCRITURA"));
            // A single value, not wrapped in an array, also serves as the parameter list.
            object parameters = 1;
            client.AS_Execute("ESCRITURA", "DELETE FROM ESCRITURA WHERE codigo = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 2L, "b" } }, Sql(client, "SELECT * FROM ESCRITURA"));
        }

        [Fact]
        public void EjecutarSQLRunsStatementsAndReportsErrors()
        {
            using AppServerClient client = server.LoggedIn();
            Sql(client, "CREATE TABLE CONSULTA (codigo, nombre)");
            Sql(client, "INSERT INTO CONSULTA VALUES (?, ?)", 1, "uno");
            Assert.Equal(new object[] { new object[] { "uno" } }, Sql(client, "SELECT nombre FROM CONSULTA WHERE codigo = ?", 1));
            // A misspelled keyword makes the call return 1 with the database's error text instead
            // of throwing.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC nada" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void SessionServicesGiveWhatTheServerComputed()
        {
            using AppServerClient client = server.LoggedIn();
            // The company must be set before ActualizarSalidas, which records it beside the
            // logged-in user "ana".
            client.AsignaEmpresa(new object[] { "E01" });
            client.ActualizarSalidas("SAL01");
            Assert.Equal(new object[] { new object[] { "ana", "E01" } }, Sql(client, "SELECT usuario, empresa FROM SALIDAS WHERE programa = ?", "SAL01"));
            Sql(client, "INSERT INTO PROGRAMAS VALUES (?, ?)", "P01", "/programas/p01");
            // Results stay aligned with the codes given, so the unknown P99 gives null in its
            // place.
            client.BuscarPathProgramaArreglo(new object[] { "P01", "P99" }, "", "", "", out object paths);
            Assert.Equal(new object[] { "/programas/p01", null }, paths);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out object echoed));
            Assert.Equal(new object[] { "a", 1 }, echoed);
            // The minute either side allows for the server reading its clock slightly before or
            // after the test, both running on this machine.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerFaultBecomesCOMExceptionWithItsText()
        {
            using AppServerClient client = server.Connect();
            // Connect skips the login, so the server refuses the call; its fault reaches the
            // caller as a COMException carrying the server's text unchanged.
            COMException ex = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("No user has logged in to this session", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            AppServerClient client = server.LoggedIn();
            client.Dispose();
            Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
        }

        [Fact]
        public void DroppedConnectionReconnectsWhereTheCodeSaysSo()
        {
            using StandIn own = new StandIn();
            AppServerClient client = own.LoggedIn();
            // Killing and restarting keeps the port but drops the session and every in-memory
            // table, so the first call afterwards fails with this message.
            own.Stop();
            own.Start();
            COMException ex = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            // The next call succeeds and lists only the two tables a fresh server creates, so the
            // client is now in a logged-in session on the new process without the test logging in
            // again.
            Assert.Equal("PROGRAMAS,SALIDAS", client.AS_GetProviderNames());
            own.Stop();
            own.Start();
            // After a drop, EjecutarSQL and then AS_ApplyUpdates are expected to throw rather than
            // succeed on the restarted server.
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "CREATE TABLE UNA_VEZ (codigo)" }, out _, out _));
            own.Stop();
            own.Start();
            object owner = null;
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("SALIDAS", new object[] { new object[] { "ana", "E01", "P01" } }, 0, out _, ref owner));
            own.Stop();
            // With the server down, ProgramLogin still returns 0; the failure shows only as
            // dataOut of 0 and a non-empty error, which is why Program.cs checks error as well.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
            // Disposed by hand because this client is not in a using block; StandIn's own Dispose
            // then finds the process already stopped.
            client.Dispose();
        }
    }
}
