using System;
using KNmDocrlBD;

namespace Ejemplo
{
    /// <summary>
    /// The client's part: Ejemplo.exe HOST PUERTO USUARIO signs in, writes one record, reads it back
    /// and prints it with the server's date.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmDocrl gateway = new KNmDocrl();
            gateway.Set_Appserver(args[0], args[1]);
            object datosOUT;
            string error;
            if (gateway.ProgramLogin(new object[] { args[2], "" }, out datosOUT, out error) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + error);
                return;
            }
            int errores, registros;
            object ownerData = "", parametros = DBNull.Value;
            gateway.AS_ApplyUpdates("clientes", "Registro de " + args[2], 0, out errores, ref ownerData);
            Console.WriteLine("Registros: " + gateway.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref ownerData));
            Console.WriteLine("Fecha del servidor: " + gateway.BuscarFechaServidor());
            gateway.Dispose();
        }
    }
}
