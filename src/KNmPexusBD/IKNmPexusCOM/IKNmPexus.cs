/*
 * Declares the COM-visible interface of the service client: setting the server and port, logging
 * in, and forwarding generic, SQL and other requests. Array data crosses COM typed as object, and
 * results come back through out parameters or integer codes.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPexusBD
{
	[Guid("D02C5C66-40DB-488A-80E9-5C336643523F")]
	[ComVisible(true)]
	public interface IKNmPexus
	{

		void	Set_Appserver(string pStServidor, string pStPuerto);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
