/*
 * Exposes a WCF session service to COM clients: each method turns COM variants (DBNull, object)
 * into the object[] shapes the service contract expects, forwards the call over the shared channel
 * in com, and converts WCF failures into COMException. Set_Appserver must run first to build the
 * channel and store the host and port. ProgramLogin then stores its input so that InicializaServer
 * can rebuild the channel and log in again. Several methods meet a CommunicationException by
 * calling InicializaServer and repeating the call once, while faults and most timeouts are
 * reported as COMException with the fault text or the inactivity text. Dispose closes or aborts
 * the channel.
 */
using System;
using ADODB;
using Midas;

using System.ServiceModel;
using System.Transactions;
using System.Runtime.InteropServices;
using KNmCunidBD.ServiceReference;
using KactusDiscovery;

namespace KNmCunidBD
{
	/// <summary>
	/// Registered for COM under the ProgID shown, it serves both the program calls of IKNmCunid and
	/// the provider calls of Midas.IAppServer by forwarding each one to the same WCF channel.
	/// </summary>
	[Guid("57648E27-8E40-4742-962B-3BA2276F4E23"),
	System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
	System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ProgId("KNmCunidBD.KNmCunid")]
	public class KNmCunid : KNmCunidBD.IKNmCunid, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Appended to COM errors raised for timeouts and, in several methods, for communication
		/// failures; it tells the user the idle time ran out and asks them to log in again.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Channel built by Set_Appserver and null until then, so a forwarding call made earlier
		/// raises NullReferenceException, which the general catch wraps in a COMException.
		/// </summary>
		IKNmCunidWCF com;
		/// <summary>
		/// g_data_in holds the last login input so it can be replayed on reconnect; g_data_out only
		/// receives the output of that replayed login.
		/// </summary>
		object g_data_in, g_data_out;
		/// <summary>
		/// Error text from the replayed login, used as the COMException message when that login
		/// returns 1.
		/// </summary>
		string g_Txterror;
		/// <summary>
		/// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
		/// the channel.
		/// </summary>
		string g_servidor;
		string g_puerto;

		public KNmCunid()
		{
		}

		#region Funciones de AppServer
		/// <summary>
		/// A null service result is mapped to DBNull.Value, so the COM caller receives a null
		/// variant rather than a null reference.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (result == null)
					return DBNull.Value;
				return result;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// The retry runs inside the catch, so if it fails as well, the WCF exception
				// reaches the caller without being wrapped.
				InicializaServer();
				object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (result == null)
					return DBNull.Value;
				return result;
			}
			catch (TimeoutException ex)
			{
				// The server may have applied the delta before the timeout, so it is not resent: the
				// channel is rebuilt and the caller is told.
				InicializaServer();
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Normalizes Params to the object[] the contract needs: DBNull becomes "", and any
		/// non-array is wrapped. So DBNull ends up as [""] and a single value 5 as [5], while an
		/// array passes through unchanged.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if (CommandText == null)
				CommandText = "";
			if (Params is DBNull)
				Params = "";
			object[] arrParam;
			if (Params is object[] && !(Params is DBNull))
				arrParam = (object[])Params;
			else
			{
				arrParam = new object[1];
				arrParam[0] = Params;
			}
			try
			{
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
				// On success the caller's Params is reset to "", so the array the service returns
				// through ref arrParam is not handed back to the caller.
				Params = "";
				return result;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				InicializaServer();
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
				Params = "";
				return result;
			}
			catch (TimeoutException ex)
			{
				// Unlike AS_ApplyUpdates, a timeout here rebuilds the channel and resends the same
				// request once.
				InicializaServer();
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
				Params = "";
				return result;
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			// Data must be DBNull or an object[]. This cast runs before the try, so any other type
			// raises an InvalidCastException that is not wrapped. DBNull is sent as the
			// one-element array [""].
			object[] arrParam;
			if (!(Data is DBNull))
				arrParam = (object[])Data;
			else
			{
				arrParam = new object[1];
				arrParam[0] = "";
			}
			try
			{
				return com.AS_DataRequest(ProviderName, arrParam);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Communication failures get one reconnect and resend, while timeouts are only
				// reported.
				InicializaServer();
				return com.AS_DataRequest(ProviderName, arrParam);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// If the resend fails, its exception propagates without being wrapped in a
				// COMException.
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Unlike the other provider calls, no failure here triggers a reconnect; a
		/// CommunicationException is reported with only its own message.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the cast so that InicializaServer can replay this login after
				// rebuilding the channel; it stays stored even if the cast or the call then fails.
				g_data_in = p_data_in;
				object[] rDataIN = (object[])p_data_in;
				object[] rDataOUT;
				int result = com.ProgramLogin(rDataIN, out rDataOUT, out p_txtError);
				p_data_out = rDataOUT;
				return result;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Communication failures and timeouts do not throw here. The caller gets 0 as the
				// result, a boxed 0 as data and the exception text in p_txtError.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
		}
		#endregion

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] rDataIN;
			// DBNull input is sent as [""]. Any other non-array fails the cast, which is outside
			// the try, so the error is not wrapped.
			if (pDataIN is DBNull)
			{
				rDataIN = new object[1];
				rDataIN[0] = "";
			}
			else
				rDataIN = (object[])pDataIN;
			try
			{
				object[] rDataOUT;
				int result = com.Generic(rDataIN, out rDataOUT);
				pDataOUT = rDataOUT;
				return result;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// There is no reconnect here: both communication failures and timeouts become the
				// inactivity message.
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// In this and the following methods, the parts of the error text are joined by two
				// spaces.
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				// The cast is inside the try, so a non-array pArrPrograma surfaces as a
				// COMException through the general catch.
				object[] rArrPrograma = (object[])pArrPrograma;
				object[] rDataOUT;
				com.BuscarPathProgramaArreglo(rArrPrograma, pStParams, pStTipUsua, pStCodUsua, out rDataOUT);
				pDataOUT = rDataOUT;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			try
			{
				// Here too the cast sits inside the try, so a wrong input type surfaces as a
				// COMException.
				object[] rDataIN = (object[])pDataIN;
				return com.GenerarRMT(rDataIN);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] rDataIN = (object[])pDataIN;
				com.AsignaEmpresa(rDataIN);
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] rDataIN = (object[])pDataIN;
				object[] rDataOUT;
				int result = com.EjecutarSQL(rDataIN, out rDataOUT, out pStError);
				pDataOUT = rDataOUT;
				return result;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				InicializaServer();
				// pDataIN is cast again because the local declared in the try is out of scope in
				// this catch.
				object[] rDataIN = (object[])pDataIN;
				object[] rDataOUT;
				int result = com.EjecutarSQL(rDataIN, out rDataOUT, out pStError);
				pDataOUT = rDataOUT;
				return result;
			}
			catch (TimeoutException ex)
			{
				// The server may have run the statement before the timeout, so it is not resent.
				InicializaServer();
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// Rebuilds the channel from the saved host and port, then replays the saved login. A login
		/// result of 1 counts as failure and is raised with the login's error text. If the replayed
		/// login itself hits a communication failure or timeout, ProgramLogin returns 0 without
		/// throwing, so the caller's retry still runs on the new channel.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_servidor, g_puerto);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new System.Runtime.InteropServices.COMException(g_Txterror);
		}

		/// <summary>
		/// Saves both values for later reconnects. Each call replaces com with a fresh channel, and
		/// the previous channel is aborted so that its connection is released.
		/// </summary>
		public void Set_Appserver(string servidor, string puerto)
		{
			// Both values are stored before the channel is built, so a later reconnect targets the
			// same address even if building this channel throws.
			g_servidor = servidor;
			g_puerto = puerto;
			// Abort ends the old session at once and does not throw on a faulted channel, whereas
			// Close would.
			if (com != null)
				((IClientChannel)com).Abort();
			com = new ServiceWrapper<IKNmCunidWCF>(servidor, puerto).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Dispose does not clear com, so a later Set_Appserver call aborts this closed channel
		/// before replacing it.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
			{
				IClientChannel channel = (IClientChannel)this.com;
				if (channel.State == CommunicationState.Faulted)
				{
					//If the channel is faulted, abort it.
					channel.Abort();
				}
				else
				{
					// Close ends the session in an orderly way; on a faulted channel it would
					// throw, which is why the faulted case aborts instead.
					channel.Close();
				}
			}
		}
	}
}
