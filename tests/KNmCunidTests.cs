/*
 * Tests KNmCunid end to end against ServidorAplicaciones.Servidor, hosted in the test process over
 * net.tcp. xUnit builds a new instance for each test, so each test gets its own port, host and
 * client, already logged in as "ana". Reiniciar aborts the host and reopens it on the same port.
 * That drops the server session and its login while the client keeps its old channel, and the last
 * tests use it to check how each method behaves after a drop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ServidorAplicaciones;
using Xunit;

namespace KNmCunidBD.Tests
{
	/// <summary>
	/// Each test hosts the stand-in application server on a free port of localhost and calls
	/// KNmCunid as the COM client does, after Set_Appserver and a successful ProgramLogin.
	/// </summary>
	public class KNmCunidTests : IDisposable
	{
		readonly int puerto;
		ServiceHost host;
		readonly KNmCunid cunid = new KNmCunid();
		/// <summary>
		/// The owner field is passed by ref as OwnerData to every AS_ call that takes it.
		/// </summary>
		object datos, owner = "";
		string error;
		int cuenta;

		public KNmCunidTests()
		{
			// Port 0 makes the OS choose a free port. The listener is stopped again so that the
			// host can bind that port.
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			host = Servidor.Abrir(puerto);
			cunid.Set_Appserver("localhost", puerto.ToString());
			// The login's datos and error stay in the fields and are checked by the first test.
			Assert.Equal(0, cunid.ProgramLogin(new object[] { "ana" }, out datos, out error));
		}

		public void Dispose()
		{
			host.Abort();
		}

		void Reiniciar()
		{
			host.Abort();
			host = Servidor.Abrir(puerto);
		}

		[Fact]
		public void ProgramLogin_devuelve_lo_enviado_y_rechaza_un_usuario_vacio()
		{
			Assert.Equal(new object[] { "ana" }, datos);
			Assert.Equal("", error);
			Assert.Equal(1, cunid.ProgramLogin(new object[] { "" }, out datos, out error));
			Assert.Equal("Usuario no valido", error);
		}

		[Fact]
		public void Generic()
		{
			// The server echoes the array and returns its length, so two elements give 2.
			Assert.Equal(2, cunid.Generic(new object[] { "a", 7 }, out datos));
			Assert.Equal(new object[] { "a", 7 }, datos);
		}

		[Fact]
		public void BuscarFechaServidor()
		{
			Assert.InRange(cunid.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas()
		{
			cunid.ActualizarSalidas("P01");
			// The server's FaultException reason arrives as the COMException's Message.
			Assert.Equal("Codigo de programa vacio", Assert.Throws<COMException>(() => cunid.ActualizarSalidas("")).Message);
		}

		[Fact]
		public void BuscarPathProgramaArreglo()
		{
			cunid.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "-x", "A", "ana", out datos);
			// The company is still "" here, so each path starts with "/": "" + "/A/ana/" + "P01" +
			// " " + "-x".
			Assert.Equal(new object[] { "/A/ana/P01 -x", "/A/ana/P02 -x" }, datos);
		}

		[Fact]
		public void GenerarRMT()
		{
			Assert.Equal(3, cunid.GenerarRMT(new object[] { 1, 2, 3 }));
		}

		[Fact]
		public void AsignaEmpresa()
		{
			cunid.AsignaEmpresa(new object[] { "E01" });
			cunid.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out datos);
			// An empty pStParams still leaves the separating space at the end of the path.
			Assert.Equal(new object[] { "E01/A/ana/P01 " }, datos);
		}

		[Fact]
		public void EjecutarSQL()
		{
			Assert.Equal(0, cunid.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
			Assert.Equal(new object[] { "SELECT 1" }, datos);
			Assert.Equal(1, cunid.EjecutarSQL(new object[] { "" }, out datos, out error));
			Assert.Equal("Sentencia SQL vacia", error);
		}

		[Fact]
		public void AS_GetRecords()
		{
			object parametros = new object[] { 1, "a" };
			// The server's Lista writes the count, a colon and the elements joined by commas: { 1,
			// "a" } gives "2:1,a".
			Assert.Equal("dspEmpleados|SELECT 1|2:1,a", cunid.AS_GetRecords("dspEmpleados", 10, out cuenta, 0, "SELECT 1", ref parametros, ref owner));
			Assert.Equal(10, cuenta);
		}

		[Fact]
		public void AS_ApplyUpdates_devuelve_DBNull_sin_errores()
		{
			// The server returns null when there are no errors, and the client is expected to hand
			// it back as DBNull.Value.
			Assert.Equal(DBNull.Value, cunid.AS_ApplyUpdates("dspEmpleados", "delta", 0, out cuenta, ref owner));
			Assert.Equal(0, cuenta);
			Assert.Equal("dspEmpleados: delta vacio", cunid.AS_ApplyUpdates("dspEmpleados", "", 0, out cuenta, ref owner));
			Assert.Equal(1, cuenta);
		}

		[Fact]
		public void AS_DataRequest()
		{
			Assert.Equal("dspEmpleados|2:x,2", cunid.AS_DataRequest("dspEmpleados", new object[] { "x", 2 }));
		}

		[Fact]
		public void AS_GetProviderNames()
		{
			Assert.Equal("dspEmpleados,dspEmpresas", cunid.AS_GetProviderNames());
		}

		[Fact]
		public void AS_GetParams()
		{
			owner = "o";
			Assert.Equal("dspEmpresas|o", cunid.AS_GetParams("dspEmpresas", ref owner));
		}

		[Fact]
		public void AS_RowRequest()
		{
			// The byte[] row is written with BitConverter.ToString, so { 1, 2 } becomes "01-02".
			Assert.Equal("dspEmpleados|01-02|3", cunid.AS_RowRequest("dspEmpleados", new byte[] { 1, 2 }, 3, ref owner));
		}

		[Fact]
		public void AS_Execute()
		{
			object parametros = "p";
			cunid.AS_Execute("dspEmpleados", "UPDATE", ref parametros, ref owner);
			// The value the server assigns to its ref Params comes back in the caller's variable.
			Assert.Equal("UPDATE|p", parametros);
		}

		[Fact]
		public void Dispose_cierra_el_canal()
		{
			cunid.Dispose();
			Assert.Throws<COMException>(() => cunid.BuscarFechaServidor());
		}

		[Fact]
		public void Conversiones_de_entrada()
		{
			// DBNull.Value is expected to reach the server as a one-element array holding "".
			Assert.Equal(1, cunid.Generic(DBNull.Value, out datos));
			Assert.Equal(new object[] { "" }, datos);
			Assert.Equal("dspEmpleados|1:", cunid.AS_DataRequest("dspEmpleados", DBNull.Value));
			object parametros = DBNull.Value;
			// A null CommandText shows as nothing between the bars, and DBNull params count as one
			// empty element.
			Assert.Equal("dspEmpleados||1:", cunid.AS_GetRecords("dspEmpleados", 0, out cuenta, 0, null, ref parametros, ref owner));
			parametros = 5;
			Assert.Equal("dspEmpleados|x|1:5", cunid.AS_GetRecords("dspEmpleados", 0, out cuenta, 0, "x", ref parametros, ref owner));
			// A non-array 5 is sent as one element, yet afterwards the ref variable is expected to
			// read "".
			Assert.Equal("", parametros);
			// A plain string where an array is expected throws InvalidCastException on the client
			// rather than a COMException.
			Assert.Throws<InvalidCastException>(() => cunid.Generic("x", out datos));
		}

		[Fact]
		public void Una_falla_del_servidor_llega_como_COMException_con_su_motivo()
		{
			Assert.Equal("Proveedor desconocido: otro", Assert.Throws<COMException>(() => cunid.AS_GetParams("otro", ref owner)).Message);
		}

		[Fact]
		public void Tras_una_caida_AS_GetRecords_reconecta_e_ingresa_de_nuevo()
		{
			Reiniciar();
			object parametros = "a";
			// The server faults every call made before a login, so a normal answer here shows that
			// the client logged in again on a new session.
			Assert.Equal("dspEmpleados|x|1:a", cunid.AS_GetRecords("dspEmpleados", 0, out cuenta, 0, "x", ref parametros, ref owner));
		}

		[Fact]
		public void Tras_un_tiempo_agotado_EjecutarSQL_y_AS_ApplyUpdates_reconectan_sin_reenviar()
		{
			Reiniciar();
			// The two timeout messages differ in the spacing before "El", and each assertion
			// matches its own form.
			Assert.EndsWith("TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => cunid.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
			// The retry succeeds, so the failed call left the client connected and logged in.
			Assert.Equal(0, cunid.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
			Reiniciar();
			Assert.EndsWith("TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => cunid.AS_ApplyUpdates("dspEmpleados", "delta", 0, out cuenta, ref owner)).Message);
			Assert.Equal(DBNull.Value, cunid.AS_ApplyUpdates("dspEmpleados", "delta", 0, out cuenta, ref owner));
		}

		[Fact]
		public void Tras_una_caida_Generic_informa_sin_reconectar()
		{
			Reiniciar();
			Assert.EndsWith("ExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => cunid.Generic(new object[] { "a" }, out datos)).Message);
		}

		[Fact]
		public void Tras_una_caida_ProgramLogin_devuelve_0_con_el_error()
		{
			Reiniciar();
			// After a drop the login returns 0 with datos set to 0 and a non-empty error, unlike
			// the rejection, which returns 1.
			Assert.Equal(0, cunid.ProgramLogin(new object[] { "ana" }, out datos, out error));
			Assert.Equal(0, datos);
			Assert.NotEqual("", error);
		}

		[Fact]
		public void Una_reconexion_cuyo_ingreso_falla_lanza_COMException_con_el_error()
		{
			cunid.ProgramLogin(new object[] { "" }, out datos, out error);
			Reiniciar();
			// "Usuario no valido" comes only from ProgramLogin with an empty user, so the
			// reconnection logs in with the last data sent to ProgramLogin, even a rejected one.
			Assert.Equal("Usuario no valido", Assert.Throws<COMException>(() => cunid.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
		}
	}
}
