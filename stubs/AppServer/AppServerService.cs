// Stand-in for the application server: answers each operation of the contract from one
// in-memory SQLite database that all sessions share.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private static readonly DbConnection db = OpenDatabase();
        private string user;
        private object company;

        private static DbConnection OpenDatabase()
        {
            DbConnection connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            connection.ConnectionString = "Data Source=:memory:";
            connection.Open();
            foreach (string sql in new[] { "CREATE TABLE SALIDAS (usuario, empresa, programa)", "CREATE TABLE PROGRAMAS (codigo, ruta)" })
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }

        /// <summary>Runs sql with values bound in order; gives the rows and fills columns with their names.</summary>
        private static object[] Run(string sql, IEnumerable<object> values, int count = -1, List<object> columns = null)
        {
            lock (db)
            {
                using (DbCommand command = db.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (object value in values ?? new object[0])
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.Value = value;
                        command.Parameters.Add(parameter);
                    }
                    List<object> rows = new List<object>();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        for (int i = 0; columns != null && i < reader.FieldCount; i++)
                            columns.Add(reader.GetName(i));
                        while ((count < 0 || rows.Count < count) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        private static string Identifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private void RequireLogin()
        {
            if (user == null)
                throw new FaultException("No user has logged in to this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            object[] rows = Run(CommandText != "" ? CommandText : "SELECT * FROM " + Identifier(ProviderName), Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Identifier(ProviderName) + " VALUES (" + string.Join(",", Array.ConvertAll(row, v => "?")) + ")", row);
                }
                catch (DbException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            List<object> columns = new List<object>();
            Run("SELECT * FROM " + Identifier(ProviderName), null, 0, columns);
            return columns.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            object[] columns = (object[])AS_GetParams(ProviderName, ref OwnerData);
            object[] rows = Run("SELECT * FROM " + Identifier(ProviderName) + " WHERE " + Identifier((string)columns[0]) + " = ?", new[] { Row }, 1);
            return rows.Length > 0 ? rows[0] : null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", Array.ConvertAll(Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null), row => ((object[])row)[0]));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1));
                return 0;
            }
            catch (DbException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Run("INSERT INTO SALIDAS (usuario, empresa, programa) VALUES (?, ?, ?)", new[] { user, company, pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = Array.ConvertAll(pArrPrograma, code =>
            {
                object[] rows = Run("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", new[] { code }, 1);
                return rows.Length > 0 ? ((object[])rows[0])[0] : null;
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }
    }
}
