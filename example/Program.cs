/*
 * Runs one session through KBpGamop from the command line. Set_Appserver points the client at host
 * and port, and ProgramLogin must succeed before any other call. It then prints the server date
 * and the code and data of EjecutarSQL. A login answer of 1 ends the run, printing the refusal
 * text.
 */
using System;
using KBpGamopBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client's part. Arguments: host, port, user, SQL statement.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KBpGamop lServidor = new KBpGamop();
            lServidor.Set_Appserver(args[0], args[1]);

            object lDatosLogin;
            string lTxtError;
            if (lServidor.ProgramLogin(new object[] { args[2] }, out lDatosLogin, out lTxtError) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + lTxtError);
                return;
            }
            Console.WriteLine("Fecha del servidor: " + lServidor.BuscarFechaServidor());

            object lDatosSQL;
            int lRespuesta = lServidor.EjecutarSQL(new object[] { args[3] }, out lDatosSQL, out lTxtError);
            Console.WriteLine("EjecutarSQL: " + lRespuesta + " " + string.Join(", ", (object[])lDatosSQL));
            lServidor.Dispose();
        }
    }
}
