// Ejemplo: hace la parte del cliente Delphi, una llamada de cada trabajo de KNmPexus.
namespace KNmPexusEjemplo
{
    using System;
    using System.Linq;
    using KNmPexusBD;

    public static class Program
    {
        /// <summary>
        /// Formats a value for the console and recurses into object[], so nested rows print as
        /// nested brackets: new object[] { 1, null, new object[] { "a" } } gives "[1, null, [a]]".
        /// A null prints as "null", and anything else uses its ToString.
        /// </summary>
        private static string Texto(object pValor)
        {
            var arreglo = pValor as object[];
            return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : pValor == null ? "null" : pValor.ToString();
        }

        public static int Main(string[] args)
        {
            // Expects host, port, user and password in that order. With fewer arguments it prints
            // the usage line and exits with 2; a full run returns 0.
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: KNmPexusEjemplo.exe HOST PUERTO USUARIO CLAVE");
                return 2;
            }
            string usuario = args[2];
            // Each user works in a separate table, e.g. user "ana" gives EJEMPLO_ANA.
            string tabla = "EJEMPLO_" + usuario.ToUpper();
            using (var pexus = new KNmPexus())
            {
                object datos;
                string error;
                int cantidad;
                object dueno = null;
                pexus.Set_Appserver(args[0], args[1]);
                Console.WriteLine("ProgramLogin: " + pexus.ProgramLogin(new object[] { usuario, args[3] }, out datos, out error) + " " + Texto(datos) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + pexus.BuscarFechaServidor());

                pexus.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS " + tabla + " (ID INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out datos, out error);
                // Deleting every ID above 0 empties whatever an earlier run left, so the fixed IDs
                // inserted next can be written again.
                object parametros = new object[] { 0 };
                pexus.AS_Execute(tabla, "DELETE FROM " + tabla + " WHERE ID > ?", ref parametros, ref dueno);
                // The third row repeats ID 1, which the table's primary key rejects, so cantidad
                // is expected to be 1 and fallas to hold that one message.
                var fallas = pexus.AS_ApplyUpdates(tabla, new object[] { new object[] { 1, usuario }, new object[] { 2, args[3] }, new object[] { 1, "repetido" } }, -1, out cantidad, ref dueno);
                Console.WriteLine("AS_Execute y AS_ApplyUpdates: " + cantidad + " errores " + Texto(fallas));
                Console.WriteLine("EjecutarSQL: " + pexus.EjecutarSQL(new object[] { "SELECT NOMBRE FROM " + tabla + " WHERE ID = ?", 2 }, out datos, out error) + " " + Texto(datos) + " " + error);

                Console.WriteLine("AS_GetProviderNames: " + pexus.AS_GetProviderNames());
                // With no command text and DBNull params, as in the tests, every row comes back
                // after a first row of column names. cantidad counts only the data rows.
                parametros = DBNull.Value;
                datos = pexus.AS_GetRecords(tabla, -1, out cantidad, 0, null, ref parametros, ref dueno);
                Console.WriteLine("AS_GetRecords: " + cantidad + " " + Texto(datos));
                Console.WriteLine("AS_GetParams: " + Texto(pexus.AS_GetParams(tabla, ref dueno)));
                Console.WriteLine("AS_RowRequest: " + Texto(pexus.AS_RowRequest(tabla, 1, 0, ref dueno)));
                Console.WriteLine("AS_DataRequest: " + pexus.AS_DataRequest(tabla, DBNull.Value));

                pexus.AsignaEmpresa(new object[] { "EMPRESA_" + usuario });
                // The tests expect 2, the number of inputs, and in datos the user, the company set
                // just above, then the inputs.
                Console.WriteLine("Generic: " + pexus.Generic(new object[] { usuario, args[3] }, out datos) + " " + Texto(datos));

                pexus.ActualizarSalidas(tabla);
                pexus.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM SALIDAS WHERE PROGRAMA = ?", tabla }, out datos, out error);
                Console.WriteLine("ActualizarSalidas: salidas de " + tabla + " " + Texto(datos));

                // INSERT OR REPLACE keeps a rerun from failing on an existing program code. The
                // lookup below is then expected to give this path for the table and null for
                // NO_EXISTE.
                pexus.EjecutarSQL(new object[] { "INSERT OR REPLACE INTO PROGRAMAS VALUES (?, ?)", tabla, "/kactus/" + usuario }, out datos, out error);
                pexus.BuscarPathProgramaArreglo(new object[] { tabla, "NO_EXISTE" }, "", "A", usuario, out datos);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));

                Console.WriteLine("GenerarRMT: " + pexus.GenerarRMT(new object[] { usuario, args[3] }));
            }
            return 0;
        }
    }
}
