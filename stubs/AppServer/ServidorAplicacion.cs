// Plain stand-in for the application server (the product's server and its database), which can't be
// had here. It answers IKSoVertmWCF from its input alone, one instance per session, over net.tcp on
// localhost, and writes one console line per call.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using KSoVertmBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKSoVertmWCF
    {
        // Data packets and last commands by provider, one store for all sessions.
        static readonly ConcurrentDictionary<string, object> paquetes = new ConcurrentDictionary<string, object>();
        static readonly ConcurrentDictionary<string, string> comandos = new ConcurrentDictionary<string, string>();

        string usuario;
        object empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicación en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the server on localhost at the given port; close the host to stop it.</summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKSoVertmWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKSoVertmWCF", new Uri("net.tcp://" + IPAddress.Loopback + ":" + puerto + "/IKSoVertmWCF"));
            host.Open();
            return host;
        }

        static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo.Select(Texto)) + "}";
        }

        void Registrar(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (operacion != "ProgramLogin" && usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        object Paquete(string ProviderName)
        {
            object paquete;
            if (!paquetes.TryGetValue(ProviderName, out paquete))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return paquete;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", (object)pDataIN);
            string nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            if (nombre == "")
            {
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { nombre };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params == null ? 0 : Params.Length;
            return Paquete(ProviderName);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return string.Join(",", paquetes.Keys.OrderBy(n => n));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            string comando;
            return comandos.TryGetValue(ProviderName, out comando) ? comando : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Paquete(ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            comandos[ProviderName] = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            string sentencia = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (sentencia == "")
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { empresa, sentencia };
            pStError = "";
            return 0;
        }
    }
}
