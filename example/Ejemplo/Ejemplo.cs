// Does the Delphi client's part: Ejemplo.exe HOST PORT USER PASSWORD
using System;
using KSoInfacBD;

namespace Ejemplo
{
    class Ejemplo
    {
        static int Main(string[] args)
        {
            KSoInfac kactus = new KSoInfac();
            kactus.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // A result of 1 means the login failed and error holds the reason.
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());

            int errores;
            // dueno is passed by ref as the owner data of each provider call below.
            object dueno = "";
            kactus.AS_ApplyUpdates("EMPLEADOS", "1;Ana", 0, out errores, ref dueno);
            kactus.AS_ApplyUpdates("EMPLEADOS", "2;Luis", 0, out errores, ref dueno);

            int leidos;
            object parametros = DBNull.Value;
            // Count -1 requests every record; leidos receives how many came back.
            object registros = kactus.AS_GetRecords("EMPLEADOS", -1, out leidos, 0, "", ref parametros, ref dueno);
            Console.WriteLine("Registros (" + leidos + "):\n" + registros);

            kactus.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out datos, out error);
            // datos comes back as an object array, and its first element is printed.
            Console.WriteLine("EjecutarSQL: " + ((object[])datos)[0]);

            // After Dispose, further calls on kactus throw COMException, as the tests check.
            kactus.Dispose();
            return 0;
        }
    }
}
