// Stand-in para el servidor de aplicaciones Kactus: una instancia por sesion sobre una base
// SQLite en memoria (una conexion para el proceso); cada proveedor es una tabla.
namespace KNmPexusWCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using Mono.Data.Sqlite;
    using KNmPexusBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmPexus : IKNmPexusWCF
    {
        private static readonly SqliteConnection g_conexion = CrearBase();
        private string g_usuario;
        private object g_empresa;

        private static SqliteConnection CrearBase()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var comando = conexion.CreateCommand())
            {
                comando.CommandText = "CREATE TABLE SALIDAS (PROGRAMA TEXT, USUARIO TEXT, FECHA TEXT);"
                    + "CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, RUTA TEXT);"
                    + "CREATE TABLE RMT (VALOR);";
                comando.ExecuteNonQuery();
            }
            return conexion;
        }

        // Primer elemento: los nombres de las columnas; luego una fila por elemento.
        private static List<object[]> Consultar(string pStSql, IEnumerable<object> pValores)
        {
            lock (g_conexion)
            {
                using (var comando = Preparar(pStSql, pValores))
                using (var lector = comando.ExecuteReader())
                {
                    var filas = new List<object[]>();
                    filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray());
                    while (lector.Read())
                    {
                        filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
                    }
                    return filas;
                }
            }
        }

        private static int Ejecutar(string pStSql, IEnumerable<object> pValores)
        {
            lock (g_conexion)
            {
                using (var comando = Preparar(pStSql, pValores))
                {
                    return comando.ExecuteNonQuery();
                }
            }
        }

        private static SqliteCommand Preparar(string pStSql, IEnumerable<object> pValores)
        {
            var comando = g_conexion.CreateCommand();
            comando.CommandText = pStSql;
            foreach (var valor in pValores)
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor ?? DBNull.Value });
            }
            return comando;
        }

        private void ValidarSesion()
        {
            if (this.g_usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var usuario = Convert.ToString(pDataIN[0]);
            if (usuario == "")
            {
                pDataOUT = null;
                pStError = "Usuario o clave no validos";
                return 1;
            }
            this.g_usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1)).Skip(1).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException mSqlExcep)
            {
                pDataOUT = null;
                pStError = mSqlExcep.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Skip(1).Select(f => f[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            var filas = CommandText != "" ? Consultar(CommandText, Params) : Consultar("SELECT * FROM " + ProviderName, new object[0]);
            var resultado = filas.Take(Count == -1 ? filas.Count : Count + 1).ToArray<object>();
            RecsOut = resultado.Length - 1;
            return resultado;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Consultar("SELECT * FROM " + ProviderName + " LIMIT 0", new object[0])[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var columnas = (object[])AS_GetParams(ProviderName, ref OwnerData);
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + columnas[0] + " = ?", new[] { Row }).Skip(1).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Consultar("SELECT COUNT(*) FROM " + ProviderName, new object[0])[1][0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException mSqlExcep)
                {
                    errores.Add(mSqlExcep.Message);
                    if (MaxErrors != -1 && errores.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Ejecutar(CommandText, Params as object[] ?? new[] { Params });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            this.g_empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { this.g_usuario, this.g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Ejecutar("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (?, ?, ?)", new object[] { pStCodProg, this.g_usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(codigo => Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new[] { codigo }).Skip(1).Select(f => f[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Sum(valor => Ejecutar("INSERT INTO RMT (VALOR) VALUES (?)", new[] { valor }));
        }
    }
}
