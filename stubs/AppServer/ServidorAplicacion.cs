// Stand-in: a plain in-memory replacement of the desktop client's application server, which can't
// be had here. It implements the WCF contract of src/ServiceReference so that the gateway can run
// against it; it is not the real server and holds none of its business logic.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmDocrlBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session: the signed-in user and the company belong to the session; the
    /// providers and the updated programs are shared by all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKNmDocrlWCF
    {
        private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
        private static readonly List<string> programasActualizados = new List<string>();
        private string usuario;
        private string empresa = "";

        /// <summary>
        /// Opens the service at the address that ServiceWrapper builds for ("localhost", puerto).
        /// </summary>
        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKNmDocrlWCF), new NetTcpBinding(), "net.tcp://localhost:" + puerto + "/" + typeof(IKNmDocrlWCF).Name);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones (stand-in) en el puerto " + args[0] + ". Enter para terminar.");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Prints the call with the arguments it got and, except for ProgramLogin, refuses it when
        /// the session has not signed in.
        /// </summary>
        private void Registrar(string llamada, params object[] argumentos)
        {
            Console.WriteLine(llamada + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (llamada != "ProgramLogin" && usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado, ingrese con ProgramLogin");
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// The records of a provider that exists; the caller holds the lock on proveedores.
        /// </summary>
        private static List<string> Proveedor(string nombre)
        {
            List<string> registros;
            if (!proveedores.TryGetValue(nombre, out registros))
            {
                throw new FaultException("El proveedor " + nombre + " no existe");
            }
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            string usuarioIN = Convert.ToString(pDataIN[0]);
            if (usuarioIN == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    proveedores[ProviderName] = new List<string>();
                }
                proveedores[ProviderName].Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<string> registros;
            lock (proveedores)
            {
                registros = Count == -1 ? Proveedor(ProviderName).ToList() : Proveedor(ProviderName).Take(Count).ToList();
            }
            RecsOut = registros.Count;
            OwnerData = Params.Length;
            return string.Join(Environment.NewLine, registros);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (proveedores)
            {
                return string.Join(",", proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            lock (proveedores)
            {
                return Proveedor(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (proveedores)
            {
                return Proveedor(ProviderName).FirstOrDefault(r => r.StartsWith(Convert.ToString(Row)));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (proveedores)
            {
                OwnerData = Proveedor(ProviderName).RemoveAll(r => r == CommandText);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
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
            lock (programasActualizados)
            {
                programasActualizados.Add(pStCodProg);
                Console.WriteLine("Programas actualizados: " + string.Join(", ", programasActualizados));
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(empresa + "\\" + programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            string sentencia = Convert.ToString(pDataIN[0]);
            pDataOUT = sentencia == "" ? new object[0] : new object[] { sentencia, pDataIN.Length - 1 };
            pStError = sentencia == "" ? "La sentencia SQL está vacía" : "";
            return sentencia == "" ? 1 : 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Registrar("Procesar", pDataIn);
            string proceso = Convert.ToString(pDataIn[0]);
            pDataOut = proceso == "" ? new object[0] : pDataIn.Skip(1).ToArray();
            pStError = proceso == "" ? "Debe indicar el código del proceso" : "";
            return proceso == "" ? 1 : 0;
        }
    }
}
