// Stand-in for the application server, a whole server program this project can't have. It hosts
// IKNmCunidWCF at net.tcp://localhost:{port}/IKNmCunidWCF and computes each answer from what the
// call sent, so a caller sees what crossed the wire.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmCunidBD.ServiceReference;

namespace ServidorAplicaciones
{
	/// <summary>
	/// One instance per session. Every call but ProgramLogin faults until a login has succeeded on
	/// the session.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servidor : IKNmCunidWCF
	{
		static readonly string[] Proveedores = { "dspEmpleados", "dspEmpresas" };
		bool conectado;
		string empresa = "";

		public static void Main(string[] args)
		{
			Abrir(int.Parse(args[0]));
			Console.WriteLine("Servidor de aplicaciones en el puerto " + args[0]);
			// Runs until it is ended, also when standard input is closed.
			Thread.Sleep(Timeout.Infinite);
		}

		public static ServiceHost Abrir(int puerto)
		{
			var host = new ServiceHost(typeof(Servidor));
			host.AddServiceEndpoint(typeof(IKNmCunidWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmCunidWCF");
			host.Open();
			return host;
		}

		void Validar()
		{
			if (!conectado)
				throw new FaultException("La sesion no ha ingresado al programa");
		}

		void ValidarProveedor(string ProviderName)
		{
			Validar();
			if (!Proveedores.Contains(ProviderName))
				throw new FaultException("Proveedor desconocido: " + ProviderName);
		}

		// A string or byte[], as Mono carries them inside an object.
		static string Texto(object valor)
		{
			return valor is byte[] ? BitConverter.ToString((byte[])valor) : Convert.ToString(valor);
		}

		// The code or text in element 0, "" when there is none.
		static string Primero(object[] datos)
		{
			return datos == null || datos.Length == 0 ? "" : Texto(datos[0]);
		}

		static string Lista(object[] valores)
		{
			return valores.Length + ":" + string.Join(",", valores.Select(Texto));
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			if (Primero(pDataIN) == "")
			{
				pDataOUT = new object[0];
				pStError = "Usuario no valido";
				return 1;
			}
			conectado = true;
			pDataOUT = pDataIN;
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Validar();
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Validar();
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Validar();
			if (string.IsNullOrEmpty(pStCodProg))
				throw new FaultException("Codigo de programa vacio");
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Validar();
			pDataOUT = pArrPrograma.Select(programa => (object)(empresa + "/" + pStTipUsua + "/" + pStCodUsua + "/" + Texto(programa) + " " + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Validar();
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Validar();
			if (Primero(pDataIN) == "")
				throw new FaultException("Codigo de empresa vacio");
			empresa = Primero(pDataIN);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Validar();
			if (Primero(pDataIN) == "")
			{
				pDataOUT = new object[0];
				pStError = "Sentencia SQL vacia";
				return 1;
			}
			pDataOUT = pDataIN;
			pStError = "";
			return 0;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			ValidarProveedor(ProviderName);
			// An empty delta is the one error this stand-in knows.
			ErrorCount = string.IsNullOrEmpty(Texto(Delta)) ? 1 : 0;
			if (ErrorCount == 0)
				return null;
			return ProviderName + ": delta vacio";
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			ValidarProveedor(ProviderName);
			RecsOut = Count;
			return ProviderName + "|" + CommandText + "|" + Lista(Params);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			ValidarProveedor(ProviderName);
			return ProviderName + "|" + Lista(Data);
		}

		public object AS_GetProviderNames()
		{
			Validar();
			return string.Join(",", Proveedores);
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			ValidarProveedor(ProviderName);
			return ProviderName + "|" + Texto(OwnerData);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			ValidarProveedor(ProviderName);
			return ProviderName + "|" + Texto(Row) + "|" + RequestType;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			ValidarProveedor(ProviderName);
			Params = CommandText + "|" + Texto(Params);
		}
	}
}
