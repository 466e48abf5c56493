using System;
using System.Runtime.InteropServices;

namespace KNmCunidBD
{
	/// <summary>
	/// COM interface for the program-level calls. Set_Appserver must be called before any other
	/// member.
	/// </summary>
	[Guid("AF135C87-BDDF-4604-89B5-63C90F7A88D2")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IKNmCunid
	{
		/// <summary>
		/// Opens the service channel to the server's host and port, which are kept for reconnects.
		/// </summary>
		void Set_Appserver(string servidor, string puerto);

		//Funciones del Programa

		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

		/// <summary>
		/// DBNull input is sent as a single empty string.
		/// </summary>
		int Generic(object pDataIN, out object pDataOUT);

		DateTime BuscarFechaServidor();

		void ActualizarSalidas(string pStCodProg);

		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

		int GenerarRMT(object pDataIN);

		void AsignaEmpresa(object pDataIN);

		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
