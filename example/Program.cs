// Example caller of KNmFirse: Example.exe SERVER SERVICE USER
using System;
using KNmFirseBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The using block disposes the client and closes its channel, including on the early
            // return after a failed login.
            using (var firse = new KNmFirse())
            {
                firse.Set_Appserver(args[0], args[1]);
                object datos; string error;
                firse.ProgramLogin(new object[] { args[2] }, out datos, out error);
                // Success is judged by datos being an array, not by the return code, because a
                // login that fails to reach the server still returns 0.
                if (!(datos is object[])) { Console.WriteLine("Error de ingreso: " + error); return; }
                Console.WriteLine("Ingreso: " + string.Join(", ", (object[])datos));
                Console.WriteLine("Fecha del servidor: " + firse.BuscarFechaServidor());
                // The company is set before the query because the server's EjecutarSQL reply
                // carries the session's company alongside the user and statement.
                firse.AsignaEmpresa(new object[] { "01" });
                firse.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error);
                Console.WriteLine("SQL: " + string.Join(", ", (object[])datos));
            }
        }
    }
}
