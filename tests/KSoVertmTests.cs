using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KSoVertmBD;
using KSoVertmBD.ServiceReference;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives KSoVertm as a desktop caller does, against the stand-in application server opened in
    /// this process on a loopback port.
    /// </summary>
    public class KSoVertmTests : IDisposable
    {
        /// <summary>
        /// Kept as a string because Set_Appserver takes the port as text.
        /// </summary>
        readonly string puerto;
        ServiceHost host;
        /// <summary>
        /// One object per test: Conectado re-points and logs in this same instance each time it is
        /// called, including after tests have aimed it elsewhere.
        /// </summary>
        readonly KSoVertm servidor = new KSoVertm();

        public KSoVertmTests()
        {
            puerto = PuertoLibre().ToString();
            host = ServidorAplicacion.Abrir(int.Parse(puerto));
        }

        static int PuertoLibre()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped again so the
            // host can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int numero = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return numero;
        }

        public void Dispose()
        {
            // Abort ends the host at once without waiting for open sessions to close.
            host.Abort();
        }

        KSoVertm Conectado()
        {
            servidor.Set_Appserver("localhost", puerto);
            // The login result is ignored; tests that rely on it check it themselves.
            servidor.ProgramLogin(new object[] { "ana" }, out object datos, out string error);
            return servidor;
        }

        void ReiniciarServidor()
        {
            // Closing drops every session, so per-session state such as the logged-in user is
            // lost, while the static stores keep their data.
            host.Close();
            host = ServidorAplicacion.Abrir(int.Parse(puerto));
        }

        [Fact]
        public void SetAppserver_AbreElCanalAlServidor()
        {
            servidor.Set_Appserver("localhost", puerto);
            var ex = Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void ProgramLogin_DevuelveResultadoDatosYError()
        {
            servidor.Set_Appserver("localhost", puerto);
            // An empty user is refused with result 1 and an error text, and the second login with
            // a name succeeds.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "" }, out object datos, out string error));
            Assert.Equal("Usuario requerido", error);
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void DatosDelProveedor_GuardaYDevuelveElPaquete()
        {
            var s = Conectado();
            object owner = "";
            Assert.Equal(DBNull.Value, s.AS_ApplyUpdates("clientes", new byte[] { 1, 2 }, -1, out int errores, ref owner));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            Assert.Equal(new byte[] { 1, 2 }, s.AS_GetRecords("clientes", -1, out int recibidos, 0, null, ref parametros, ref owner));
            Assert.Equal(1, recibidos);
            Assert.Equal("", parametros);

            parametros = new object[] { "a", "b" };
            s.AS_GetRecords("clientes", -1, out recibidos, 0, "", ref parametros, ref owner);
            Assert.Equal(2, recibidos);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void PeticionesAlProveedor()
        {
            var s = Conectado();
            object owner = "";
            s.AS_ApplyUpdates("pedidos", "paquete", -1, out int errores, ref owner);
            // The names come comma-joined from the shared static store, so other tests add names
            // too; only membership is checked.
            Assert.Contains("pedidos", ((string)s.AS_GetProviderNames()).Split(','));
            object parametros = "";
            s.AS_Execute("pedidos", "DELETE FROM pedidos", ref parametros, ref owner);
            // Gives back the command stored by AS_Execute just above.
            Assert.Equal("DELETE FROM pedidos", s.AS_GetParams("pedidos", ref owner));
            Assert.Equal("paquete", s.AS_RowRequest("pedidos", "1", 1, ref owner));
            Assert.Equal("", s.AS_DataRequest("pedidos", DBNull.Value));
            Assert.Equal("a,b", s.AS_DataRequest("pedidos", new object[] { "a", "b" }));
        }

        [Fact]
        public void Generic_EnviaDBNullComoArregloVacio()
        {
            var s = Conectado();
            Assert.Equal(1, s.Generic(DBNull.Value, out object datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(2, s.Generic(new object[] { "x", 3 }, out datos));
            Assert.Equal(new object[] { "x", 3 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            var fecha = Conectado().BuscarFechaServidor();
            // Server and test run in the same process and read the same clock, so a window of one
            // minute each side covers the call.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Programas_BuscaRutasYActualizaSalidas()
        {
            var s = Conectado();
            s.BuscarPathProgramaArreglo(new object[] { "nomina", "caja" }, "", "U", "ana", out object rutas);
            Assert.Equal(new object[] { "nomina.exe", "caja.exe" }, rutas);
            s.ActualizarSalidas("nomina");
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServidor()
        {
            Assert.Equal(3, Conectado().GenerarRMT(new object[] { "2026", "12", "01" }));
        }

        [Fact]
        public void AsignaEmpresa_FijaLaEmpresaDeLaSesion()
        {
            var s = Conectado();
            s.AsignaEmpresa(new object[] { "07" });
            s.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out string error);
            Assert.Equal(new object[] { "07", "SELECT 1" }, datos);
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoDatosYError()
        {
            var s = Conectado();
            Assert.Equal(0, s.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out string error));
            // This session never called AsignaEmpresa, so that first element is null.
            Assert.Equal(new object[] { null, "SELECT 1" }, datos);
            Assert.Equal(1, s.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void SesionCaida_IniciaSesionDeNuevoYRepiteUnaVez()
        {
            var s = Conectado();
            object owner = "";
            s.AS_ApplyUpdates("cuentas", "paquete", -1, out int errores, ref owner);

            // The restart drops the session, yet the call below is expected to succeed without the
            // test logging in. The packet is still found because the store is static.
            ReiniciarServidor();
            object parametros = DBNull.Value;
            Assert.Equal("paquete", s.AS_GetRecords("cuentas", -1, out int recibidos, 0, null, ref parametros, ref owner));

            // After a second restart, Generic is expected to fail, and the message is checked by
            // its ending only.
            ReiniciarServidor();
            var ex = Assert.Throws<COMException>(() => s.Generic(DBNull.Value, out object datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void SesionCaida_ExecuteNoSeRepite()
        {
            var s = Conectado();
            ReiniciarServidor();
            object parametros = "", owner = "";
            // The call on a dropped session is expected to fail rather than be repeated.
            Assert.Throws<COMException>(() => s.AS_Execute("cuentas", "DELETE FROM cuentas", ref parametros, ref owner));
            // A fresh login then finds no command for "cuentas", so the DELETE never reached the
            // server.
            Assert.Null(Conectado().AS_GetParams("cuentas", ref owner));
        }

        [Fact]
        public void TiempoAgotado_CambiosYaHechosNoSeRepiten()
        {
            using (var intermediario = new Intermediario())
            {
                servidor.Set_Appserver("localhost", intermediario.Puerto);
                servidor.ProgramLogin(new object[] { "ana" }, out object datos, out string error);
                object owner = "";
                // Set only after login, so the login reply passes and the next reply is the one
                // cut.
                intermediario.CortarRespuesta = true;
                var ex = Assert.Throws<COMException>(() => servidor.AS_ApplyUpdates("saldos", "paquete", -1, out int errores, ref owner));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
                // Conectado points straight at the class's host, and the provider is listed there
                // through the shared static store. So the server applied the update even though
                // the caller got an error.
                Assert.Contains("saldos", ((string)Conectado().AS_GetProviderNames()).Split(','));

                // Conectado above re-aimed the object at the direct port, so it is pointed back at
                // the relay and logged in again before the second cut.
                servidor.Set_Appserver("localhost", intermediario.Puerto);
                servidor.ProgramLogin(new object[] { "ana" }, out datos, out error);
                intermediario.CortarRespuesta = true;
                ex = Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "INSERT INTO saldos VALUES (1)" }, out datos, out error));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
        }

        /// <summary>
        /// A stand-in server reached through a loopback relay. When CortarRespuesta is set, the relay
        /// drops the connection at the server's next answer: the server has done the call and the
        /// client gets no answer, which Mono reports as a timeout.
        /// </summary>
        class Intermediario : IDisposable
        {
            readonly TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            readonly ServiceHost servidorAplicacion = new ServiceHost(typeof(ServidorAplicacion));
            /// <summary>
            /// Written by the test thread and read and cleared by relay threads.
            /// </summary>
            public volatile bool CortarRespuesta;
            public string Puerto => ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();

            public Intermediario()
            {
                escucha.Start();
                // The server listens on this second port, and clients reach it only through the
                // relay's port.
                int puertoServidor = PuertoLibre();
                // The endpoint address names the relay's port, because the client writes it into
                // every message.
                servidorAplicacion.AddServiceEndpoint(typeof(IKSoVertmWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + Puerto + "/IKSoVertmWCF", new Uri("net.tcp://" + IPAddress.Loopback + ":" + puertoServidor + "/IKSoVertmWCF"));
                servidorAplicacion.Open();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Each client connection gets its own connection to the server and two
                            // one-way pumps. Stopping escucha makes this accept throw a
                            // SocketException, which ends the loop.
                            var cliente = escucha.AcceptTcpClient();
                            var destino = new TcpClient();
                            destino.Connect(IPAddress.Loopback, puertoServidor);
                            Pasar(cliente, destino, false);
                            // Only the server-to-client pump checks CortarRespuesta, so requests
                            // always reach the server.
                            Pasar(destino, cliente, true);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            void Pasar(TcpClient de, TcpClient a, bool respuestas)
            {
                new Thread(() =>
                {
                    var bloque = new byte[65536];
                    int leidos;
                    try
                    {
                        while ((leidos = de.GetStream().Read(bloque, 0, bloque.Length)) > 0)
                        {
                            // The flag is cleared as it fires, so only one reply is cut. Breaking
                            // closes both sockets below, and the client sees the connection end
                            // with no answer.
                            if (respuestas && CortarRespuesta)
                            {
                                CortarRespuesta = false;
                                break;
                            }
                            a.GetStream().Write(bloque, 0, leidos);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Closing both ends also stops the opposite pump, whose read or write then
                    // throws and is swallowed.
                    de.Close();
                    a.Close();
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Stopping the listener ends the accept loop; Abort ends the relay's own host.
                escucha.Stop();
                servidorAplicacion.Abort();
            }
        }

        [Fact]
        public void SesionCaida_ReingresoRechazadoLevantaElErrorDelServidor()
        {
            var s = Conectado();
            // The empty user is refused. After the restart the renewed login is expected to be
            // refused too, with the server's text "Usuario requerido" as the exception message,
            // which matches a renewed login that sends the empty user again.
            s.ProgramLogin(new object[] { "" }, out object datos, out string error);
            ReiniciarServidor();
            object parametros = "", owner = "";
            var ex = Assert.Throws<COMException>(() => s.AS_GetRecords("cuentas", -1, out int recibidos, 0, "", ref parametros, ref owner));
            Assert.Equal("Usuario requerido", ex.Message);
        }

        [Fact]
        public void Fallos_LleganComoCOMException()
        {
            var s = Conectado();
            object parametros = "", owner = "";
            var ex = Assert.Throws<COMException>(() => s.AS_GetRecords("ninguno", -1, out int recibidos, 0, "", ref parametros, ref owner));
            // The fault text for an unknown provider arrives unchanged as the COMException
            // message.
            Assert.Equal("Proveedor desconocido: ninguno", ex.Message);
            ex = Assert.Throws<COMException>(() => s.GenerarRMT("no es arreglo"));
            // A string where an array is expected is expected to give a COMException whose message
            // starts with the exception's type name.
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var s = Conectado();
            s.Dispose();
            // Once the object is disposed, any call is expected to throw a COMException.
            Assert.Throws<COMException>(() => s.Generic(DBNull.Value, out object datos));
        }
    }
}
