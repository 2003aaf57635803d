/*
 * Example client that connects to a server given as host:port plus a service name, logs in with a
 * user and key, selects a company, saves and reads back one packet for the provider "Empleados",
 * and runs one SQL statement. The arguments are positional: host:port, service, user, key,
 * company.
 */
using System;
using System.Text;
using KBpProtoBD;

namespace Cliente
{
    /********************
     * 
     * Observación:                  Ejemplo: hace la parte del Cliente Delphi.
     *                               Uso: Cliente.exe host:puerto servicio usuario clave empresa
     * 
     ********************/
    public class Program
    {
        public static void Main(string[] args)
        {
            KBpProto bd = new KBpProto();
            bd.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // On failure the error text is printed, and the client is released before returning
            // without calling any other service.
            int login = bd.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? string.Join(",", (object[])datos) : error));
            if (login != 0)
            {
                bd.Dispose();
                return;
            }

            bd.AsignaEmpresa(new object[] { args[4] });

            int errores;
            object owner = null;
            // The packet is the UTF-8 text "empleado de <user>;"; a DBNull result is printed as
            // "guardado".
            object aplicado = bd.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("empleado de " + args[2] + ";"), 0, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (aplicado is DBNull ? "guardado" : aplicado) + ", errores " + errores);

            int registros;
            object parametros = DBNull.Value;
            // A count of -1 asks for every stored packet, so the text printed holds every packet
            // saved for this provider, concatenated.
            byte[] paquete = (byte[])bd.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + registros + " paquetes: " + Encoding.UTF8.GetString(paquete));

            // The stub server does not run the statement: datos returns the user, the company and
            // the number of statements, here 1.
            int sql = bd.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(",", (object[])datos) + " " + error);

            bd.Dispose();
        }
    }
}
