/*
 * Connects to the application server at the host and port given as the first two arguments and
 * logs in with the optional third argument as user. On success it prints the server date, the SQL
 * answer and the AS_GetRecords result with its record count.
 */
using System;
using KNmCunidBD;

namespace Ejemplo
{
	/// <summary>
	/// Does what the COM client does: Ejemplo.exe host puerto usuario.
	/// </summary>
	public static class Programa
	{
		public static void Main(string[] args)
		{
			var cunid = new KNmCunid();
			// Both args[0] and args[1] are required: with fewer arguments the indexing throws
			// before any connection is made.
			cunid.Set_Appserver(args[0], args[1]);
			object datos;
			string error;
			// A result of 1 means the login was rejected. With no third argument the user sent is
			// "", which the server in ServidorAplicaciones rejects.
			if (cunid.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out datos, out error) == 1)
				Console.WriteLine("Ingreso rechazado: " + error);
			else
			{
				Console.WriteLine("Fecha del servidor: " + cunid.BuscarFechaServidor());
				int resultado = cunid.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS" }, out datos, out error);
				Console.WriteLine("EjecutarSQL: " + resultado + " " + string.Join(",", (object[])datos) + error);
				int registros;
				object parametros = "01", owner = "";
				Console.WriteLine("AS_GetRecords: " + cunid.AS_GetRecords("dspEmpleados", 10, out registros, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref owner) + " (" + registros + ")");
			}
			cunid.Dispose();
		}
	}
}
