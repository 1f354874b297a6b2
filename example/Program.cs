// Does the client program's part: connect, log in, write and read rows, ask the server's date.
// Usage: dotnet run --project example -- HOST PORT USER
using System;
using AppServerBridge;

using (AppServerClient client = new AppServerClient())
{
    client.Set_Appserver(args[0], args[1]);
    object dataOut;
    string error;
    // A communication error also returns 0, with its text in error.
    if (client.ProgramLogin(new object[] { args[2], "" }, out dataOut, out error) != 0 || !string.IsNullOrEmpty(error))
    {
        Console.WriteLine("Login failed: " + error);
        return 1;
    }
    Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);

    foreach (object[] statement in new[] { new object[] { "CREATE TABLE CLIENTES (codigo, nombre)" }, new object[] { "INSERT INTO CLIENTES VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" } })
        Console.WriteLine("EjecutarSQL " + statement[0] + ": " + client.EjecutarSQL(statement, out dataOut, out error) + " " + error);
    Console.WriteLine("Providers: " + client.AS_GetProviderNames());

    object parameters = DBNull.Value, ownerData = null;
    int count;
    object[] rows = (object[])client.AS_GetRecords("CLIENTES", -1, out count, 0, null, ref parameters, ref ownerData);
    foreach (object[] row in rows)
        Console.WriteLine("Row: " + string.Join(", ", row));

    Console.WriteLine("Server date: " + client.BuscarFechaServidor());
}
return 0;
