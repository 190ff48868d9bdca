/*
 * xUnit creates a new instance of this class for each test. Field setup picks a free loopback
 * port, the constructor opens the KNmPexusWCF host there and points a new KNmPexus at it, and
 * Dispose releases the client and aborts the host. The server keeps its SQLite database in one
 * static connection for the whole process, so data one test writes stays visible to later tests.
 * For that reason each test uses its own table names and program codes.
 */
namespace KNmPexusBD.Tests
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Xunit;

    // Abre el stand-in del servidor de aplicaciones en este proceso y usa KNmPexus como el cliente Delphi.
    public class KNmPexusTests : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, so the constructor can open the host on
        /// this port and point the client at it.
        /// </summary>
        private readonly string g_puerto = PuertoLibre().ToString();
        private ServiceHost g_host;
        private readonly KNmPexus g_pexus = new KNmPexus();

        public KNmPexusTests()
        {
            this.g_host = KNmPexusWCF.Program.AbrirHost(int.Parse(this.g_puerto));
            this.g_pexus.Set_Appserver("localhost", this.g_puerto);
        }

        /// <summary>
        /// Abort shuts the host at once without waiting for open sessions. g_host is the latest
        /// host, because some tests replace it.
        /// </summary>
        public void Dispose()
        {
            this.g_pexus.Dispose();
            this.g_host.Abort();
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped so the
            // host can bind that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// The server rejects most calls on a session that has not logged in, so tests call this
        /// first and assert the success code 0.
        /// </summary>
        private void Ingresar(string pStUsuario)
        {
            object datos;
            string error;
            Assert.Equal(0, this.g_pexus.ProgramLogin(new object[] { pStUsuario, "clave" }, out datos, out error));
        }

        /// <summary>
        /// Runs SQL with the positional values that follow the statement and returns only the data
        /// rows, without the row of column names. For example, Sql("SELECT ID, NOMBRE FROM T_SQL
        /// WHERE ID &gt;= ? ORDER BY ID", 1) gives { { 1L, "uno" }, { 2L, "dos" } }.
        /// </summary>
        private object[] Sql(params object[] pDataIN)
        {
            object datos;
            string error;
            Assert.Equal(0, this.g_pexus.EjecutarSQL(pDataIN, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuario_YRechazaUsuarioVacio()
        {
            object datos;
            string error;
            Assert.Equal(0, this.g_pexus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);

            Assert.Equal(1, this.g_pexus.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario o clave no validos", error);

            // With the host gone, ProgramLogin is expected to report the failure through code 1
            // and an error text rather than throw.
            this.g_host.Abort();
            Assert.Equal(1, this.g_pexus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveFechaDelServidor()
        {
            var antes = DateTime.Now.AddSeconds(-1);
            var fecha = this.g_pexus.BuscarFechaServidor();
            Assert.InRange(fecha, antes, DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void EjecutarSQL_ConParametros_YErrorDeSql()
        {
            Ingresar("ana");
            Sql("CREATE TABLE T_SQL (ID INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO T_SQL VALUES (?, ?), (?, ?)", 1, "uno", 2, "dos");
            var filas = Sql("SELECT ID, NOMBRE FROM T_SQL WHERE ID >= ? ORDER BY ID", 1);
            // SQLite integers come back as long, hence 1L.
            Assert.Equal(new object[] { 1L, "uno" }, (object[])filas[0]);
            Assert.Equal(new object[] { 2L, "dos" }, (object[])filas[1]);

            object datos;
            string error;
            // A SQL error is expected to return 1 with the SQLite message, not to throw.
            Assert.Equal(1, this.g_pexus.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out datos, out error));
            Assert.Contains("NO_EXISTE", error);
        }

        [Fact]
        public void CanalCaido_ReconectaEIngresaDeNuevo_YReingresoRechazadoEsCOMException()
        {
            Ingresar("ana");
            // The restarted host opens a new session that has not logged in, so the Sql call below
            // succeeds only if the client reconnects and logs in again. WHERE 0 yields no rows
            // whatever RMT holds.
            this.g_host.Abort();
            this.g_host = KNmPexusWCF.Program.AbrirHost(int.Parse(this.g_puerto));
            Assert.Empty(Sql("SELECT * FROM RMT WHERE 0"));

            object datos;
            string error;
            // This failed login with an empty user is what the client repeats after the next
            // restart. Its return value is not checked here.
            this.g_pexus.ProgramLogin(new object[] { "", "clave" }, out datos, out error);
            this.g_host.Abort();
            this.g_host = KNmPexusWCF.Program.AbrirHost(int.Parse(this.g_puerto));
            // The rejected login is expected to surface as a COMException that carries the login
            // error text.
            var excepcion = Assert.Throws<COMException>(() => this.g_pexus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario o clave no validos", excepcion.Message);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            object datos;
            // Generic is called before any login, and the server's fault text is expected as the
            // COMException message.
            var excepcion = Assert.Throws<COMException>(() => this.g_pexus.Generic(new object[] { "x" }, out datos));
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", excepcion.Message);

            Ingresar("ana");
            object dueno = null;
            excepcion = Assert.Throws<COMException>(() => this.g_pexus.AS_GetParams("NO_EXISTE", ref dueno));
            Assert.Contains("NO_EXISTE", excepcion.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar("ana");
            // After Dispose, calls are expected to throw a COMException whose message names
            // ObjectDisposedException.
            this.g_pexus.Dispose();
            var excepcion = Assert.Throws<COMException>(() => this.g_pexus.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", excepcion.Message);
        }

        [Fact]
        public void DatosDeProveedor_SeLeen()
        {
            Ingresar("ana");
            Sql("CREATE TABLE CLIENTES (ID INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO CLIENTES VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            Assert.Contains("CLIENTES", ((string)this.g_pexus.AS_GetProviderNames()).Split(','));

            int registros;
            object parametros = DBNull.Value;
            object dueno = null;
            // Count -1 asks for every row. datos[0] holds the column names, so datos[3] is the
            // third data row.
            var datos = (object[])this.g_pexus.AS_GetRecords("CLIENTES", -1, out registros, 0, null, ref parametros, ref dueno);
            Assert.Equal(3, registros);
            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])datos[0]);
            Assert.Equal(new object[] { 3L, "tres" }, (object[])datos[3]);

            parametros = new object[] { 1 };
            // Count 1 gives one data row after the header. The value 1 binds to ID > ?, which
            // leaves "dos" first.
            datos = (object[])this.g_pexus.AS_GetRecords("CLIENTES", 1, out registros, 0, "SELECT NOMBRE FROM CLIENTES WHERE ID > ? ORDER BY ID", ref parametros, ref dueno);
            Assert.Equal(1, registros);
            Assert.Equal(new object[] { new object[] { "NOMBRE" }, new object[] { "dos" } }, datos);

            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])this.g_pexus.AS_GetParams("CLIENTES", ref dueno));
            // The row is matched on the first column, ID, so 2 finds "dos".
            Assert.Equal(new object[] { 2L, "dos" }, (object[])this.g_pexus.AS_RowRequest("CLIENTES", 2, 0, ref dueno));
            Assert.Equal(3L, this.g_pexus.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void DatosDeProveedor_SeEscriben()
        {
            Ingresar("ana");
            Sql("CREATE TABLE PEDIDOS (ID INTEGER PRIMARY KEY, VALOR TEXT)");
            int errores;
            object dueno = null;
            // When no row fails, the server returns null, which is expected here as DBNull.Value.
            Assert.Equal(DBNull.Value, this.g_pexus.AS_ApplyUpdates("PEDIDOS", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out errores, ref dueno));
            Assert.Equal(0, errores);

            // ID 1 already exists, so one UNIQUE error comes back while row 3 is still inserted,
            // as the final select shows.
            var fallas = (object[])this.g_pexus.AS_ApplyUpdates("PEDIDOS", new object[] { new object[] { 1, "x" }, new object[] { 3, "c" } }, -1, out errores, ref dueno);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)Assert.Single(fallas));

            object parametros = new object[] { "d", 3 };
            this.g_pexus.AS_Execute("PEDIDOS", "UPDATE PEDIDOS SET VALOR = ? WHERE ID = ?", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" }, new object[] { 3L, "d" } }, Sql("SELECT * FROM PEDIDOS ORDER BY ID"));
        }

        [Fact]
        public void AsignaEmpresa_YGeneric_DevuelvenEmpresaYEntrada()
        {
            Ingresar("ana");
            this.g_pexus.AsignaEmpresa(new object[] { "EMP01" });
            object datos;
            // Generic returns the count of inputs, and datos holds the user, the company, then the
            // inputs.
            Assert.Equal(2, this.g_pexus.Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "ana", "EMP01", "a", 5 }, (object[])datos);
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            Ingresar("luis");
            this.g_pexus.ActualizarSalidas("NMPRG01");
            Assert.Equal(new object[] { "luis" }, (object[])Assert.Single(Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NMPRG01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutaOVacio()
        {
            Ingresar("ana");
            Sql("INSERT INTO PROGRAMAS VALUES (?, ?)", "NM001", "/kactus/nm001");
            object rutas;
            this.g_pexus.BuscarPathProgramaArreglo(new object[] { "NM001", "NO001" }, "", "A", "ana", out rutas);
            Assert.Equal(new object[] { "/kactus/nm001", null }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMT_EscribeCadaElemento()
        {
            Ingresar("ana");
            // One row is written per element and the count of rows written is returned. RMT is
            // shared by every test in the process, and no other test inserts into it.
            Assert.Equal(2, this.g_pexus.GenerarRMT(new object[] { "rmt-a", "rmt-b" }));
            Assert.Equal(new object[] { "rmt-a", "rmt-b" }, Sql("SELECT VALOR FROM RMT ORDER BY VALOR").Select(f => ((object[])f)[0]));
        }
    }
}
