/*
 * Runs every KSoVertm method once against the application server at host args[0] and port args[1],
 * logging in as args[2], and prints each result. A login result other than 0 prints the error,
 * disposes the object and ends the run. The AS_ calls all share one ownerData object by reference.
 */
using System;
using System.Linq;
using KSoVertmBD;

namespace Example
{
    /// <summary>
    /// Does what a desktop COM caller does: creates KSoVertm (with new, as there is no COM here),
    /// connects, logs in and calls every method once. Arguments: host, port, user.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// An object array prints as its elements, each formatted the same way, joined by commas in
        /// braces, so {"a", {"b", 1}} prints as {a,{b,1}}. Any other value goes through
        /// Convert.ToString, which gives an empty string for null.
        /// </summary>
        static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo.Select(Texto)) + "}";
        }

        public static void Main(string[] args)
        {
            var servidor = new KSoVertm();
            servidor.Set_Appserver(args[0], args[1]);
            // args[2] is sent as the only element of the login data, and 0 is the success result.
            int resultado = servidor.ProgramLogin(new object[] { args[2] }, out object datos, out string error);
            if (resultado != 0)
            {
                Console.WriteLine(error);
                servidor.Dispose();
                return;
            }
            Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(datos));

            object ownerData = "";
            object nulo = servidor.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, -1, out int errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + (nulo is DBNull ? "DBNull" : Texto(nulo)) + ", errores " + errores);
            // With DBNull.Value here, the tests expect registros to come back as 1 and parametros
            // to become an empty string.
            object parametros = DBNull.Value;
            var paquete = (byte[])servidor.AS_GetRecords("clientes", -1, out int registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + paquete.Length + " bytes, " + registros + " parámetros");
            Console.WriteLine("AS_GetProviderNames: " + Texto(servidor.AS_GetProviderNames()));
            object parametrosExecute = "";
            servidor.AS_Execute("clientes", "UPDATE clientes SET activo = 1", ref parametrosExecute, ref ownerData);
            Console.WriteLine("AS_GetParams: " + Texto(servidor.AS_GetParams("clientes", ref ownerData)));
            var fila = (byte[])servidor.AS_RowRequest("clientes", "1", 1, ref ownerData);
            Console.WriteLine("AS_RowRequest: " + fila.Length + " bytes");
            Console.WriteLine("AS_DataRequest: " + Texto(servidor.AS_DataRequest("clientes", new object[] { "a", "b" })));

            // The tests expect DBNull.Value to reach the server as an array holding one empty
            // string, so this prints 1 {}.
            Console.WriteLine("Generic: " + servidor.Generic(DBNull.Value, out object generico) + " " + Texto(generico));
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            servidor.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "U", args[2], out object rutas);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(rutas));
            servidor.ActualizarSalidas("nomina");
            Console.WriteLine("ActualizarSalidas: hecho");
            Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "2026", "12" }));
            servidor.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            resultado = servidor.EjecutarSQL(new object[] { "SELECT 1" }, out object filas, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(filas) + " " + error);
            // The tests expect any call after Dispose to throw a COMException.
            servidor.Dispose();
        }
    }
}
