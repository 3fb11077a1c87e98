// Stand-in for the application server, which can't be had here: it hosts IAppServerService over
// net.tcp (security off, one instance per session) and does the plain work of each operation on an
// in-memory SQLite database seeded from seed.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KNmCtpreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        static readonly string[] Providers = { "AS", "SC", "SCAS" };
        static SqliteConnection db;

        // Empresa de la sesion: null hasta que la sesion hace login.
        string empresa;

        /// <summary>
        /// args: direccion base (net.tcp://localhost:8523/) y nombre del servicio (AppServer).
        /// </summary>
        static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? args[0] : "net.tcp://localhost:8523/", args.Length > 1 ? args[1] : "AppServer");
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(string address, string serviceName)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));
            }
            ServiceHost host = new ServiceHost(typeof(AppServerService), new Uri(address));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), serviceName);
            host.Open();
            return host;
        }

        #region SQL

        /// <summary>
        /// Nombres de los parametros (@x, :x, $x) que usa la consulta, en orden.
        /// </summary>
        static string[] Names(string sql)
        {
            return Regex.Matches(sql, @"[@:$]\w+").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
        }

        /// <summary>
        /// Los valores se ligan en orden a los parametros con nombre de la consulta, o a sus ?.
        /// </summary>
        static SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            string[] names = Names(sql);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.Add(new SqliteParameter(i < names.Length ? names[i] : null, values[i]));
            return cmd;
        }

        /// <summary>
        /// A lo sumo max filas (max menor que 1: todas). Un query "" no devuelve tabla.
        /// </summary>
        static DataSet Query(string sql, int max, params object[] values)
        {
            DataSet ds = new DataSet();
            if (sql != "")
                lock (db) new SqliteDataAdapter(Command(sql, values)).Fill(ds, 0, Math.Max(max, 0), "Tabla");
            return ds;
        }

        static int Execute(string sql, params object[] values)
        {
            lock (db) return Command(sql, values).ExecuteNonQuery();
        }

        static object Scalar(string sql, params object[] values)
        {
            if (sql == "") return null;
            object value;
            lock (db) value = Command(sql, values).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        void Sesion()
        {
            if (empresa == null) throw new FaultException("La sesion no ha hecho login");
        }

        void Proveedor(string providerName)
        {
            Sesion();
            if (!Providers.Contains(providerName)) throw new FaultException("Proveedor desconocido: " + providerName);
        }

        #endregion

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataSet ds = Query("SELECT u.codi_empr, e.ejercicio, u.nomb_cort FROM usuarios u JOIN empresas e ON e.codi_empr = u.codi_empr WHERE u.codi_usua = ?", -1, pDataIN[2]);
            if (ds.Tables[0].Rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "No existe el usuario " + pDataIN[2];
                return 100;
            }
            empresa = (string)ds.Tables[0].Rows[0][0];
            pDataOUT = new object[] { ds.GetXml() };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            try
            {
                pDataOUT = new object[] { Query((string)pDataIN[0], -1).GetXml() };
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[] { ex.Message };
                return 777;
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = new object[] { Query((string)pDataIN[0], -1, pDataIN.Skip(1).ToArray()).GetXml() };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Execute("UPDATE programas SET contabiliza = 0, hora_salida = ? WHERE codi_prog = ?", DateTime.Now.ToString("s"), pStCodProg);
        }

        /// <summary>
        /// pDataOUT: path y archivo de cada programa, uno tras otro.
        /// </summary>
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            List<object> salida = new List<object>();
            foreach (object programa in pArrPrograma)
            {
                DataRowCollection rows = Query("SELECT path, archivo FROM programas WHERE codi_prog = ?", -1, programa).Tables[0].Rows;
                if (rows.Count == 0) throw new FaultException("No existe el programa " + programa);
                salida.AddRange(rows[0].ItemArray);
            }
            pDataOUT = salida.ToArray();
        }

        /// <summary>
        /// pDataIN: ano y mes de las provisiones de la empresa de la sesion.
        /// </summary>
        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return Execute("UPDATE provisiones SET definitiva = 1 WHERE definitiva = 0 AND codi_empr = ? AND ano = ? AND mes = ?", empresa, pDataIN[0], pDataIN[1]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            if (Scalar("SELECT codi_empr FROM empresas WHERE nomb_bd = ? AND codi_empr = ?", pDataIN[0], pDataIN[1]) == null)
                throw new FaultException("No existe la empresa " + pDataIN[1] + " en " + pDataIN[0]);
            empresa = (string)pDataIN[1];
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Providers);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Proveedor(ProviderName);
            DataSet ds = Query((string)OwnerData, Count, Params);
            RecsOut = ds.Tables[0].Rows.Count;
            return ds.GetXml();
        }

        /// <summary>
        /// Delta: XML de un DataSet cuya tabla es la de destino; cada fila se inserta o reemplaza.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor(ProviderName);
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader((string)Delta));
            DataTable table = ds.Tables[0];
            string[] columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = "INSERT OR REPLACE INTO " + table.TableName + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "?")) + ")";
            List<string> errores = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                try { Execute(sql, row.ItemArray); }
                catch (SqliteException ex) { errores.Add(ex.Message); }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join(Environment.NewLine, errores);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor(ProviderName);
            return Scalar((string)Data[0], Data.Skip(1).ToArray());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Proveedor(ProviderName);
            return string.Join(",", Names((string)OwnerData));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor(ProviderName);
            return Query((string)OwnerData, -1, Row).GetXml();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName);
            OwnerData = Execute(CommandText, Params);
        }
    }
}
