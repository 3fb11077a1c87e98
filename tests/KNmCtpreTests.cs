/*
 * Runs xUnit tests that drive KNmCtpre the way a COM client would and check its answers against
 * AppServerService hosted in the same process. The server is opened once, by static initializers,
 * on a free loopback port. xUnit builds a new class instance per test, so each test gets its own
 * KNmCtpre, and with it its own per-session server instance, which must log in before any member
 * that calls Sesion. All hosts share the static in-memory SQLite database, seeded only on the
 * first Open, so rows one test changes stay changed for later tests, even across the restart
 * test's hosts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmCtpreBD.Tests
{
    /// <summary>
    /// Each test goes through KNmCtpre as a COM client does, against the stand-in application
    /// server hosted in-process on a free loopback port.
    /// </summary>
    public class KNmCtpreTests : IDisposable
    {
        /// <summary>
        /// Static initializers run in textual order, so Address is set before Host reads it;
        /// swapping these two fields would hand Open a null address.
        /// </summary>
        static readonly string Address = FreeAddress();
        /// <summary>
        /// Nothing reads this field; its initializer is what opens the shared server, once per test
        /// run.
        /// </summary>
        static readonly ServiceHost Host = AppServerService.Open(Address, "AppServer");

        /// <summary>
        /// Each KNmCtpre gets its own session, and so its own empresa on the server, so a test that
        /// needs a login must do it on this client.
        /// </summary>
        readonly KNmCtpre ctpre = new KNmCtpre();

        public KNmCtpreTests()
        {
            ctpre.Set_Appserver(Address, "AppServer");
        }

        public void Dispose()
        {
            ctpre.Dispose();
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port, which is read back and released so the
        /// ServiceHost can take it.
        /// </summary>
        static string FreeAddress()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://localhost:" + port + "/";
        }

        /// <summary>
        /// The server reads only pDataIN[2] as the user code, so the other three entries are
        /// placeholders the server never reads.
        /// </summary>
        static int Login(KNmCtpre client, string user, out object dataOut, out string error)
        {
            return client.ProgramLogin(new object[] { "", "", user, "Adm" }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login(ctpre, "ADMIN", out dataOut, out error));
        }

        /// <summary>
        /// The server takes the query from OwnerData and ignores CommandText, which is why null
        /// goes there.
        /// </summary>
        object Records(KNmCtpre client, string query, object parameters, int count, out int recsOut)
        {
            object ownerData = query;
            return client.AS_GetRecords("AS", count, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLoginGivesCompanyOrUnknownUser()
        {
            object dataOut;
            string error;
            // An unknown user makes the server return 100 with the user code in pStError and leave
            // empresa null.
            Assert.Equal(100, Login(ctpre, "NADIE", out dataOut, out error));
            Assert.Contains("NADIE", error);

            Assert.Equal(0, Login(ctpre, "ADMIN", out dataOut, out error));
            string login = (string)((object[])dataOut)[0];
            Assert.Contains("<codi_empr>01</codi_empr>", login);
            Assert.Contains("<ejercicio>2005/01/01</ejercicio>", login);
            Assert.Contains("<nomb_cort>Administrador</nomb_cort>", login);
        }

        [Fact]
        public void GenericReturnsRowsOr777WithTheError()
        {
            Login();
            object dataOut;
            // Generic returns the DataSet as XML in dataOut[0], one element per column value.
            Assert.Equal(0, ctpre.Generic(new object[] { "SELECT nomb_empl FROM empleados WHERE codi_empr = '02'" }, out dataOut));
            Assert.Contains("<nomb_empl>Rosa Diaz</nomb_empl>", (string)((object[])dataOut)[0]);

            // A SqliteException from a bad statement becomes return code 777, with the SQLite
            // message in dataOut[0] in place of XML.
            Assert.Equal(777, ctpre.Generic(new object[] { "SELEC 1" }, out dataOut));
            Assert.Contains("syntax error", (string)((object[])dataOut)[0]);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersClock()
        {
            Assert.InRange(ctpre.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasClosesTheProgramsExit()
        {
            Login();
            // ActualizarSalidas needs a login, since it calls Sesion; the Generic call then reads
            // the row back through the same session.
            ctpre.ActualizarSalidas("NM002");
            object dataOut;
            ctpre.Generic(new object[] { "SELECT contabiliza, hora_salida IS NOT NULL AS salida FROM programas WHERE codi_prog = 'NM002'" }, out dataOut);
            Assert.Contains("<contabiliza>0</contabiliza>", (string)((object[])dataOut)[0]);
            Assert.Contains("<salida>1</salida>", (string)((object[])dataOut)[0]);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesPathAndFileOrReportsTheFault()
        {
            Login();
            object dataOut;
            ctpre.BuscarPathProgramaArreglo(new object[] { "NM001", "CT001" }, "", "", "ADMIN", out dataOut);
            // Results come flattened in request order, path then file: two programs give four
            // entries.
            Assert.Equal(new object[] { @"C:\Nomina", "NmLiquida.exe", @"C:\Contable", "CtAsientos.exe" }, (object[])dataOut);

            // The server's FaultException is expected to reach the caller as a COMException
            // carrying the same message.
            COMException ex = Assert.Throws<COMException>(() => ctpre.BuscarPathProgramaArreglo(new object[] { "XX9" }, "", "", "ADMIN", out dataOut));
            Assert.Equal("No existe el programa XX9", ex.Message);
        }

        [Fact]
        public void AsignaEmpresaChangesTheCompanyThatGenerarRMTWorksOn()
        {
            Login();
            // The first call is expected to mark two of company 01's undefined 2024/1 provisions
            // as definitive; the second finds none left because the UPDATE requires definitiva =
            // 0. The database is shared, so these counts hold only the first time this test runs
            // in a process.
            Assert.Equal(2, ctpre.GenerarRMT(new object[] { 2024, 1 }));
            Assert.Equal(0, ctpre.GenerarRMT(new object[] { 2024, 1 }));

            // AsignaEmpresa checks the (nomb_bd, codi_empr) pair exists before switching empresa,
            // so GenerarRMT now updates company 02's rows.
            ctpre.AsignaEmpresa(new object[] { "NOMINA", "02" });
            Assert.Equal(1, ctpre.GenerarRMT(new object[] { 2024, 1 }));

            COMException ex = Assert.Throws<COMException>(() => ctpre.AsignaEmpresa(new object[] { "NOMINA", "99" }));
            Assert.Equal("No existe la empresa 99 en NOMINA", ex.Message);
        }

        [Fact]
        public void EjecutarSQLBindsValuesOrGives1WithTheError()
        {
            Login();
            object dataOut;
            string error;
            // Values after the query are bound in order to its ? marks, so "E2" fills codi_empl.
            Assert.Equal(0, ctpre.EjecutarSQL(new object[] { "SELECT nomb_empl FROM empleados WHERE codi_empl = ?", "E2" }, out dataOut, out error));
            Assert.Equal("", error);
            Assert.Contains("<nomb_empl>Luis Perez</nomb_empl>", (string)((object[])dataOut)[0]);

            Assert.Equal(1, ctpre.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out dataOut, out error));
            Assert.Contains("nada", error);
        }

        [Fact]
        public void ProviderNamesAreTheOnlyOnesServed()
        {
            Login();
            Assert.Equal("AS,SC,SCAS", ctpre.AS_GetProviderNames());
            // The provider check runs before the query, so an unknown name faults even with valid
            // SQL.
            Assert.Equal("Proveedor desconocido: XX", Assert.Throws<COMException>(() => ctpre.AS_DataRequest("XX", new object[] { "SELECT 1" })).Message);
        }

        [Fact]
        public void GetRecordsSendsAtMostCountRows()
        {
            Login();
            int recsOut;
            object parameters = new object[] { "01" };
            object ownerData = "SELECT codi_empl FROM empleados WHERE codi_empr = @empr";
            // Count 1 reaches Fill as maxRecords 1, so RecsOut is 1 even though company 01 has
            // more employees.
            string xml = (string)ctpre.AS_GetRecords("SC", 1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Contains("<codi_empl>E1</codi_empl>", xml);
            // The server does not assign Params, so this empty string is what KNmCtpre is expected
            // to hand back.
            Assert.Equal("", parameters);

            // Count -1 is raised to 0 by Math.Max, and Fill with maxRecords 0 returns every row.
            // The test checks >= 3 because other tests may have added rows to the shared database.
            Records(ctpre, "SELECT codi_empl FROM empleados", DBNull.Value, -1, out recsOut);
            Assert.True(recsOut >= 3);
        }

        [Fact]
        public void ApplyUpdatesWritesEachRowAndCountsTheFailed()
        {
            Login();
            int errorCount;
            object ownerData = null;
            string delta = "<NewDataSet><empleados><codi_empl>E7</codi_empl><nomb_empl>Eva Ruiz</nomb_empl><codi_empr>01</codi_empr></empleados></NewDataSet>";
            // The server returns null when no row failed; the test expects KNmCtpre to pass that
            // on as DBNull.Value.
            Assert.Equal(DBNull.Value, ctpre.AS_ApplyUpdates("AS", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("Eva Ruiz", ctpre.AS_DataRequest("AS", new object[] { "SELECT nomb_empl FROM empleados WHERE codi_empl = ?", "E7" }));

            // ReadXml builds one table from both rows, so the first row's missing path comes out
            // as DBNull. Its insert is expected to fail a NOT NULL rule while the second succeeds,
            // giving an error count of 1.
            delta = "<NewDataSet><programas><codi_prog>NM009</codi_prog><archivo>x.exe</archivo></programas>"
                  + "<programas><codi_prog>NM008</codi_prog><path>C:\\Nomina</path><archivo>y.exe</archivo></programas></NewDataSet>";
            Assert.Contains("NOT NULL", (string)ctpre.AS_ApplyUpdates("AS", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(1, errorCount);
        }

        [Fact]
        public void DBNullInputsBecomeAnEmptyQuery()
        {
            Login();
            // A DBNull query is expected to reach the server as "", for which Scalar returns null
            // and Query builds a DataSet with no table.
            Assert.Null(ctpre.AS_DataRequest("AS", DBNull.Value));
            object dataOut;
            Assert.Equal(0, ctpre.Generic(DBNull.Value, out dataOut));
        }

        [Fact]
        public void GetParamsNamesTheQuerysParameters()
        {
            Login();
            object ownerData = "SELECT * FROM provisiones WHERE codi_empl = @empl AND ano = :ano";
            // Names returns each distinct parameter in order of first appearance, whatever its
            // prefix, joined with commas.
            Assert.Equal("@empl,:ano", ctpre.AS_GetParams("AS", ref ownerData));
        }

        [Fact]
        public void RowRequestGivesTheMastersDetailRows()
        {
            Login();
            object ownerData = "SELECT mes, valor FROM provisiones WHERE codi_empl = ?";
            // The query has no named parameters, so "E1" is bound by position to the ?, and only
            // E1's provisions come back.
            string xml = (string)ctpre.AS_RowRequest("AS", "E1", 0, ref ownerData);
            Assert.Contains("<valor>150.5</valor>", xml);
            Assert.Contains("<valor>151</valor>", xml);
            Assert.DoesNotContain("<valor>98</valor>", xml);
        }

        [Fact]
        public void ExecuteCountsTheRowsChanged()
        {
            Login();
            object parameters = "C:\\Contable";
            object ownerData = null;
            // AS_Execute hands the server's affected-row count back through OwnerData; exactly one
            // program is expected to have that path.
            ctpre.AS_Execute("AS", "UPDATE programas SET contabiliza = 1 WHERE path = ?", ref parameters, ref ownerData);
            Assert.Equal(1, ownerData);
        }

        [Fact]
        public void DisposeLetsTheServerGo()
        {
            // A KNmCtpre that never called Set_Appserver is expected to dispose without throwing.
            new KNmCtpre().Dispose();
            Login();
            ctpre.Dispose();
            // After Dispose, the session is gone and any call, even one without a login check, is
            // expected to fail as a COMException.
            Assert.Throws<COMException>(() => ctpre.BuscarFechaServidor());
        }

        /// <summary>
        /// Under Mono the first call on a channel whose server went away times out, and later ones
        /// fail with an IOException, so each member is the first call after its own restart.
        /// </summary>
        [Fact]
        public void AfterARestartOnlyTheReconnectingMembersLogInAgain()
        {
            // The restart test uses its own address and host, so closing them leaves the shared
            // Host running for the other tests.
            string address = FreeAddress();
            ServiceHost host = AppServerService.Open(address, "AppServer");
            KNmCtpre client = new KNmCtpre();
            client.Set_Appserver(address, "AppServer");
            object dataOut;
            string error;
            Login(client, "ADMIN", out dataOut, out error);
            KNmCtpre gone = new KNmCtpre();
            gone.Set_Appserver(address, "AppServer");
            Login(gone, "CONS", out dataOut, out error);
            object parameters = "CONS";
            object ownerData = null;
            // CONS is deleted from the shared database, which survives the restarts, so any later
            // login as CONS fails.
            client.AS_Execute("AS", "DELETE FROM usuarios WHERE codi_usua = ?", ref parameters, ref ownerData);

            host.Close();
            host = AppServerService.Open(address, "AppServer");
            // After the restart, the client's old session is gone, so this call succeeding shows
            // KNmCtpre logged in again as ADMIN on its own.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // gone tries to log in again as CONS, which no longer exists, so the server's "No
            // existe el usuario CONS" fault is expected as a COMException.
            Assert.Contains("CONS", Assert.Throws<COMException>(() => gone.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);

            host.Close();
            host = AppServerService.Open(address, "AppServer");
            int recsOut;
            Records(client, "SELECT codi_prog FROM programas", DBNull.Value, -1, out recsOut);
            Assert.True(recsOut >= 3);
            // A plain ProgramLogin on the stale channel is expected to return 1, not the server's
            // 0, so it does not reconnect.
            Assert.Equal(1, Login(gone, "ADMIN", out dataOut, out error));

            host.Close();
            host = AppServerService.Open(address, "AppServer");
            parameters = 1;
            // AS_Execute is expected to fail after a restart instead of logging in again.
            Assert.Throws<COMException>(() => client.AS_Execute("AS", "UPDATE programas SET contabiliza = ?", ref parameters, ref ownerData));
            host.Close();
        }
    }
}
