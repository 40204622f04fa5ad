// Stand-in for the application server, which can't be had here: it serves IProgramGatewayService
// on net.tcp, keeps each session's user and company, and does the SQL work in one in-memory
// SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmPlcemBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Under Mono a FaultException reaches the client with its own reason only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IProgramGatewayService
    {
        static SqliteConnection db = Open();
        string user;
        object company;

        static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            new SqliteCommand("CREATE TABLE salidas (codigo TEXT, usuario TEXT)", connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>Hosts the service at net.tcp://{hostPort}/{name}; the caller closes or aborts it.</summary>
        public static ServiceHost Start(string hostPort, string name)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IProgramGatewayService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/" + name));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(args[0], args[1]);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        void RequireLogin([CallerMemberName] string operation = null)
        {
            if (user == null)
                throw new FaultException("Debe iniciar sesión antes de llamar a " + operation);
        }

        /// <summary>Runs sql with values bound as @p1, @p2, ...; returns the rows, NULL as null.</summary>
        static List<object[]> Query(string sql, IEnumerable<object> values, List<string> columns = null)
        {
            lock (db)
            {
                SqliteCommand command = new SqliteCommand(sql, db);
                int i = 0;
                foreach (object value in values ?? new object[0])
                    command.Parameters.AddWithValue("@p" + ++i, value);
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (i = 0; columns != null && i < reader.FieldCount; i++)
                        columns.Add(reader.GetName(i));
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows;
            }
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            pStError = "";
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Query("INSERT INTO salidas (codigo, usuario) VALUES (@p1, @p2)", new object[] { pStCodProg, user });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            List<object[]> rows = CommandText == "" ? Query("SELECT * FROM " + Table(ProviderName), null) : Query(CommandText, Params);
            object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            List<string> errors = new List<string>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + (i + 1))) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Query(CommandText, Params as object[]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            List<string> columns = new List<string>();
            Query("SELECT * FROM " + Table(ProviderName) + " LIMIT 0", null, columns);
            return columns.ToArray<object>();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            object[] columns = (object[])AS_GetParams(ProviderName, ref OwnerData);
            return Query("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table((string)columns[0]) + " = @p1", new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return Data;
        }
    }
}
