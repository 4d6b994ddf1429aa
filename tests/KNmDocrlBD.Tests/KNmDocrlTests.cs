using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmDocrlBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server in-process on a free port; Detener and Iniciar let a test take it
    /// away and bring it back between two calls.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Kept for the fixture's lifetime so that a restarted host listens where the existing
        /// gateways already point.
        /// </summary>
        public readonly int Puerto;
        private ServiceHost host;

        public Servidor()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped straight
            // away so the service host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // A fresh host replaces the closed one; session instances of the old host, and so
            // their sign-ins, do not carry over.
            host = ServidorAplicacion.Iniciar(Puerto);
        }

        public void Detener()
        {
            host.Close();
        }

        public void Dispose()
        {
            Detener();
        }
    }

    /// <summary>
    /// One test a job of the gateway, used as the desktop client uses it, then the branches they rest on.
    /// </summary>
    public class KNmDocrlTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmDocrlTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        private KNmDocrl Conectar()
        {
            KNmDocrl gateway = new KNmDocrl();
            gateway.Set_Appserver("localhost", servidor.Puerto.ToString());
            return gateway;
        }

        private KNmDocrl Ingresar(string usuario = "ana")
        {
            KNmDocrl gateway = Conectar();
            object datosOUT;
            string error;
            // The result is ignored, so Ingresar("") returns a gateway whose sign-in the server
            // refused because the user is empty.
            gateway.ProgramLogin(new object[] { usuario, "clave" }, out datosOUT, out error);
            return gateway;
        }

        private static object Leer(KNmDocrl gateway, string proveedor, int cantidad, ref object parametros, out object ownerData)
        {
            int recs;
            ownerData = "";
            return gateway.AS_GetRecords(proveedor, cantidad, out recs, 0, null, ref parametros, ref ownerData);
        }

        private static object Escribir(KNmDocrl gateway, string proveedor, string registro)
        {
            int errores;
            object ownerData = "";
            return gateway.AS_ApplyUpdates(proveedor, registro, 0, out errores, ref ownerData);
        }

        [Fact]
        public void ConectaEIngresa()
        {
            using (KNmDocrl gateway = Conectar())
            {
                object datosOUT;
                string error;
                Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out datosOUT, out error));
                Assert.Equal(new object[] { "ana" }, (object[])datosOUT);
                Assert.Equal(1, gateway.ProgramLogin(new object[] { "", "clave" }, out datosOUT, out error));
                Assert.Equal("Debe indicar el usuario", error);
            }
        }

        [Fact]
        public void LeeDatosDelProveedor()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                Escribir(gateway, "lectura", "uno");
                Escribir(gateway, "lectura", "dos");
                object parametros = DBNull.Value, ownerData;
                Assert.Contains("lectura", ((string)gateway.AS_GetProviderNames()).Split(','));
                // A count of 1 takes only the first stored record, "uno", while -1 would return
                // both, joined by a line break.
                Assert.Equal("uno", Leer(gateway, "lectura", 1, ref parametros, out ownerData));
                Assert.Equal(2, gateway.AS_GetParams("lectura", ref ownerData));
                // The row request returns the first record starting with "do", which is "dos".
                Assert.Equal("dos", gateway.AS_RowRequest("lectura", "do", 0, ref ownerData));
                Assert.Equal("a,b", gateway.AS_DataRequest("lectura", new object[] { "a", "b" }));
            }
        }

        [Fact]
        public void AdaptaLosArgumentosDelCliente()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                Escribir(gateway, "argumentos", "uno");
                // Each case pairs a Params value with the array length the server should see:
                // DBNull.Value and a single value each arrive as one element, and an array of
                // three arrives as three.
                object[][] casos = { new object[] { DBNull.Value, 1 }, new object[] { "solo", 1 }, new object[] { new object[] { "a", "b", "c" }, 3 } };
                foreach (object[] caso in casos)
                {
                    object parametros = caso[0], ownerData;
                    Leer(gateway, "argumentos", -1, ref parametros, out ownerData);
                    Assert.Equal(caso[1], ownerData);
                    // The test expects the gateway to hand back "" in Params after the call,
                    // whatever went in.
                    Assert.Equal("", parametros);
                }
                Assert.Equal("", gateway.AS_DataRequest("argumentos", DBNull.Value));
                object datosOUT;
                Assert.Equal(1, gateway.Generic(DBNull.Value, out datosOUT));
                // The server reverses the array it got and returns its length, so this shows
                // DBNull.Value reached it as one empty string.
                Assert.Equal(new object[] { "" }, (object[])datosOUT);
            }
        }

        [Fact]
        public void EscribeDatosDelProveedor()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                Assert.Equal(DBNull.Value, Escribir(gateway, "escritura", "uno"));
                Escribir(gateway, "escritura", "dos");
                object parametros = "", ownerData = "";
                gateway.AS_Execute("escritura", "uno", ref parametros, ref ownerData);
                // RemoveAll on the server drops the one record equal to "uno" and reports 1,
                // leaving only "dos", which AS_GetParams then counts.
                Assert.Equal(1, ownerData);
                Assert.Equal(1, gateway.AS_GetParams("escritura", ref ownerData));
            }
        }

        [Fact]
        public void BuscaLaFechaDelServidor()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                // The server runs in this process on the same clock, so one minute either way
                // leaves room for a slow call.
                Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void LlamadaGenerica()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                object datosOUT;
                Assert.Equal(3, gateway.Generic(new object[] { 1, "b", 3 }, out datosOUT));
                Assert.Equal(new object[] { 3, "b", 1 }, (object[])datosOUT);
            }
        }

        [Fact]
        public void EjecutaSQL()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                object datosOUT;
                string error;
                Assert.Equal(0, gateway.EjecutarSQL(new object[] { "UPDATE t SET a = ?", 5 }, out datosOUT, out error));
                // The second element is the number of values after the statement (two elements
                // minus one), not the value 5.
                Assert.Equal(new object[] { "UPDATE t SET a = ?", 1 }, (object[])datosOUT);
            }
        }

        [Fact]
        public void EjecutaUnProceso()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                object datosOUT;
                string error;
                Assert.Equal(0, gateway.Procesar(new object[] { "P01", "a", "b" }, out datosOUT, out error));
                Assert.Equal(new object[] { "a", "b" }, (object[])datosOUT);
            }
        }

        [Fact]
        public void AsignaEmpresaYBuscaLosPaths()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                gateway.AsignaEmpresa(new object[] { "EMP01" });
                object paths;
                gateway.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "-x", "A", "ana", out paths);
                // The company only holds for the session that set it, so both calls must go
                // through the same gateway.
                Assert.Equal(new object[] { "EMP01\\NOM001.exe -x" }, (object[])paths);
            }
        }

        [Fact]
        public void ActualizaSalidas()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                StringWriter consola = new StringWriter();
                TextWriter anterior = Console.Out;
                // The server writes to the console of this same process, so redirecting it catches
                // the line; the finally restores it even when the call throws.
                Console.SetOut(consola);
                try
                {
                    gateway.ActualizarSalidas("NOM777");
                }
                finally
                {
                    Console.SetOut(anterior);
                }
                // Programs added by earlier calls stay in the static list, so the pattern lets
                // other names come before NOM777.
                Assert.Matches("Programas actualizados: .*NOM777", consola.ToString());
            }
        }

        [Fact]
        public void GeneraRMT()
        {
            using (KNmDocrl gateway = Ingresar())
            {
                Assert.Equal(2, gateway.GenerarRMT(new object[] { "a", "b" }));
            }
        }

        [Fact]
        public void ReconectaYRepiteElIngreso()
        {
            using (KNmDocrl registros = Ingresar())
            using (KNmDocrl cambios = Ingresar())
            using (KNmDocrl sql = Ingresar())
            using (KNmDocrl sinReintento = Ingresar())
            using (KNmDocrl rechazado = Ingresar(""))
            {
                Escribir(registros, "reconexion", "uno");
                servidor.Detener();
                servidor.Iniciar();
                object parametros = DBNull.Value, ownerData, datosOUT;
                string error;
                // After the restart the read is expected to succeed with the record written before
                // it, because records are static and outlast the host.
                Assert.Equal("uno", Leer(registros, "reconexion", -1, ref parametros, out ownerData));
                // Updates, SQL and Generic calls on a lost session are expected to fail, telling
                // the user to sign in again, instead of being retried.
                Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => Escribir(cambios, "reconexion", "dos")).Message);
                Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "DELETE FROM t" }, out datosOUT, out error)).Message);
                Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => sinReintento.Generic(new object[] { 1 }, out datosOUT)).Message);
                // Repeating the refused sign-in brings back the server's own message about the
                // missing user.
                Assert.Equal("Debe indicar el usuario", Assert.Throws<COMException>(() => Leer(rechazado, "reconexion", -1, ref parametros, out ownerData)).Message);
            }
        }

        [Fact]
        public void SinServidorIngresoYProcesoDevuelvenCero()
        {
            using (KNmDocrl ingreso = Ingresar())
            using (KNmDocrl proceso = Ingresar())
            {
                servidor.Detener();
                try
                {
                    object datosOUT;
                    string error;
                    // With no server listening, sign-in and Procesar are expected to return 0 with
                    // an output of 0 and a non-empty error message, without throwing.
                    Assert.Equal(0, ingreso.ProgramLogin(new object[] { "ana", "clave" }, out datosOUT, out error));
                    Assert.Equal(0, datosOUT);
                    Assert.NotEmpty(error);
                    Assert.Equal(0, proceso.Procesar(new object[] { "P01" }, out datosOUT, out error));
                    Assert.Equal(0, datosOUT);
                    Assert.NotEmpty(error);
                }
                finally
                {
                    // Restarted in finally so that a failed assertion does not leave the shared
                    // fixture without a server.
                    servidor.Iniciar();
                }
            }
        }

        [Fact]
        public void LasFallasLleganComoCOMException()
        {
            using (KNmDocrl gateway = Conectar())
            {
                Assert.Equal("La sesión no ha iniciado, ingrese con ProgramLogin", Assert.Throws<COMException>(() => gateway.AS_GetProviderNames()).Message);
            }
            // A gateway that never got an address is expected to report the NullReferenceException
            // inside a COMException.
            Assert.Contains("NullReferenceException", Assert.Throws<COMException>(() => new KNmDocrl().BuscarFechaServidor()).Message);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmDocrl gateway = Ingresar();
            gateway.Dispose();
            // After Dispose, a call is expected to report ObjectDisposedException inside a
            // COMException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => gateway.AS_GetProviderNames()).Message);
        }
    }
}
