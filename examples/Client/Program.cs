// Does a COM client's part: creates KNmCtpre, connects, logs in, runs one query, asks the server's
// date, lets the server go, and prints each answer.
using System;
using KNmCtpreBD;

namespace Client
{
    class Program
    {
        /// <summary>
        /// args: direccion base, nombre del servicio, codigo de usuario, query.
        /// </summary>
        static void Main(string[] args)
        {
            KNmCtpre ctpre = new KNmCtpre();
            ctpre.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = ctpre.ProgramLogin(new object[] { "", "", args[2], "Adm" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 0)
            {
                Console.WriteLine(((object[])dataOut)[0]);
                object[] query = new object[] { args[3] };
                Console.WriteLine("Generic: " + ctpre.Generic(query, out dataOut));
                Console.WriteLine(((object[])dataOut)[0]);
                Console.WriteLine("BuscarFechaServidor: " + ctpre.BuscarFechaServidor());
            }
            ctpre.Dispose();
        }
    }
}
