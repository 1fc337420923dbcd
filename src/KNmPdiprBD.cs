/*
 * Exposes a COM-callable object that forwards each call to a WCF service channel held in `com`.
 * Incoming variant-style `object` arguments are cast or wrapped into `object[]` before the call.
 * Service exceptions are turned into `COMException`. `Set_Appserver` must run first to build the
 * channel, and `ProgramLogin` records its input so `InicializaServer` can rebuild the channel and
 * log in again. Several methods, after a communication failure or timeout, call `InicializaServer`
 * and retry once. `Dispose` closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmPdiprBD
{
	/// <summary>
	/// Registered COM clients bind to these GUIDs and the ProgId, so changing them breaks existing
	/// callers.
	/// </summary>
	[Guid("6ED3276D-F1FB-4BC0-B641-A8E6ED44B5AA")]
	[ComVisible( true )]
	public interface IKNmPdipr
	{
		/// <summary>
		/// Creates the channel every other member uses; calling anything else first makes `com`
		/// null, and the resulting `NullReferenceException` reaches the caller as a `COMException`
		/// through the general catch.
		/// </summary>
		void Set_Appserver( string valueA, string valueB );
		int ProgramLogin( object p_data_in, out object p_data_out , out string p_txtError );
		int Generic( object pDataIN , out object pDataOUT );
		DateTime BuscarFechaServidor();
		void ActualizarSalidas( string pStCodProg );
		void BuscarPathProgramaArreglo( object pArrPrograma , string pStParams , string pStTipUsua , string pStCodUsua , out object pDataOUT );
		int GenerarRMT( object pDataIN );
		void AsignaEmpresa( object pDataIN );
		int EjecutarSQL( object pDataIN , out object pDataOUT , out string pStError );
	}

	/// <summary>
	/// `AutoDual` exposes the class members through a dual interface whose layout follows member
	/// order, so reordering or inserting public members changes what early-bound COM clients see.
	/// </summary>
	[ClassInterface( ClassInterfaceType.AutoDual )]
	[ProgId("KNmPdiprBD.KNmPdipr")]
	[Guid("C197FED3-DDA3-4A62-AEFF-D186153EE741")]
	[ComVisible( true )]
	public class KNmPdipr : IKNmPdipr, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Appended to the exception type name when a timeout or lost connection is reported; the
		/// `AS_` methods join them with no separator, while the others put two spaces between them.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Proxy to the remote service; it is replaced by `Set_Appserver`, including during a
		/// reconnect, so no caller should keep its own reference.
		/// </summary>
		private ServiceReference.IAppServerWcfService com;
		/// <summary>
		/// Last login input, replayed by `InicializaServer` to open a new session after a
		/// reconnect.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Receives the outputs of the replayed login; only `g_Txterror` is read afterwards, as the
		/// message when that login returns 1.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Endpoint arguments kept so `InicializaServer` can rebuild the channel without the caller
		/// supplying them again.
		/// </summary>
		private string g_valueA;
		private string g_valueB;

		#region .. Midas.IAppServer ..

		public object AS_ApplyUpdates(string ProviderName , object Delta , int MaxErrors , out int ErrorCount , ref object OwnerData)
		{
			object objReturn;

			try
			{
				// `FaultException` must be caught before `CommunicationException` because it
				// derives from it; otherwise service faults would trigger a reconnect instead of
				// being reported.
				objReturn = com.AS_ApplyUpdates( ProviderName , Delta , MaxErrors , out ErrorCount , ref OwnerData );

				if ( objReturn == null )
				{
					// A null result becomes `DBNull.Value`, so the COM caller receives a database
					// null rather than an empty reference.
					return DBNull.Value;
				}

				return objReturn;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// Rebuilds the channel and logs in again, then repeats the call once. An exception
				// from this retry propagates as-is, because the later catch clauses of the same
				// try do not handle it.
				InicializaServer();
				objReturn = com.AS_ApplyUpdates( ProviderName , Delta , MaxErrors , out ErrorCount , ref OwnerData );

				if ( objReturn == null )
				{
					return DBNull.Value;
				}
				return objReturn;
			}
			catch(TimeoutException)
			{
				InicializaServer();
				objReturn = com.AS_ApplyUpdates( ProviderName , Delta , MaxErrors , out ErrorCount , ref OwnerData );

				if ( objReturn == null )
				{
					return DBNull.Value;
				}
				return objReturn;
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetRecords(string ProviderName , int Count , out int RecsOut , int Options , string CommandText , ref object Params , ref object OwnerData)
		{
			object _ValRetorno;
			object[]   _Params;

			// The service contract takes a string and an `object[]`, so the COM-side null and
			// `DBNull` are normalized first. For example, a `DBNull` `Params` becomes `""` here
			// and then `{ "" }` below, while an `object[]` passes through unchanged.
			if ( CommandText == null )
			{
				CommandText = "";
			}

			if ( Params is DBNull )
			{
				Params = "";
			}

			if ( Params  is object[] && !( Params is DBNull ))
			{
				_Params = (object[])Params;
			}
			else
			{
				_Params = new object[1];
				_Params[0] = Params;
			}

			try
			{
				 _ValRetorno = com.AS_GetRecords( ProviderName , Count , out RecsOut , Options , CommandText , ref _Params , ref OwnerData );
				// The by-ref `Params` handed back to the caller is always `""`; whatever the
				// service returned in `_Params` is not passed on.
				Params = "";

				return _ValRetorno;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				_ValRetorno = com.AS_GetRecords( ProviderName , Count , out RecsOut , Options , CommandText , ref _Params , ref OwnerData );
				Params = "";
				return _ValRetorno;
			}
			catch(TimeoutException)
			{
				InicializaServer();
				_ValRetorno = com.AS_GetRecords( ProviderName , Count , out RecsOut , Options , CommandText , ref _Params , ref OwnerData );
				Params = "";
				return _ValRetorno;
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName , object Data)
		{
			object[]   _Data;

			// `Data` must be `object[]` or `DBNull`. Any other type fails this cast before the
			// try, so the `InvalidCastException` is not wrapped as `COMException`.
			if ( !( Data is DBNull ))
			{
				_Data = (object[])Data;
			}
			else{
				_Data = new object[1];
				_Data[0] = "";
			}

			try
			{
				return com.AS_DataRequest( ProviderName , _Data );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// Only communication failures reconnect here; a timeout is reported to the caller
				// with the inactivity message instead of being retried.
				InicializaServer();
				return com.AS_DataRequest( ProviderName , _Data );
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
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
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetParams(string ProviderName , ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams( ProviderName , ref OwnerData );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams( ProviderName , ref OwnerData );
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_RowRequest(string ProviderName , object Row , int RequestType , ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest( ProviderName , Row , RequestType , ref OwnerData );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest( ProviderName , Row , RequestType , ref OwnerData );
			}
			catch (TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public void AS_Execute(string ProviderName , string CommandText , ref object Params , ref object OwnerData)
		{
			try
			{
				 // No retry in this method; a communication failure is reported straight away as a
				 // `COMException` carrying its own message.
				 com.AS_Execute( ProviderName , CommandText , ref Params , ref OwnerData );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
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
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		#endregion

		#region .. IKNmPdipr ..

		/// <summary>
		/// Stores both values so InicializaServer can rebuild the channel later. Each call creates
		/// a new channel and aborts the old one.
		/// </summary>
		public void Set_Appserver( string valueA, string valueB )
		{
			g_valueA = valueA;
			g_valueB = valueB;
			// `com` is null on the first call. Later calls abort the previous channel so its
			// session is not left open when the field is replaced.
			if ( com != null )
				((System.ServiceModel.IClientChannel)com).Abort();
			com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcfService>(valueA, valueB).Channel;
		}

		public int ProgramLogin( object p_data_in, out object p_data_out , out string p_txtError )
		{
			try
			{
				// Stored before the service call, so a later reconnect replays this input even if
				// the current call fails.
				g_data_in = p_data_in;
				object[]	data_out;
				object[]	data_in = (object[])p_data_in;
				int ret_ = com.ProgramLogin( data_in , out data_out , out p_txtError );
				p_data_out = data_out;
				return ret_;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Communication failures and timeouts do not throw here: the method returns 0,
				// with the boxed int 0 as output and the exception message as error text. Because
				// `InicializaServer` only throws on 1, a relogin that cannot reach the service
				// returns quietly.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch(TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
		}
		public int Generic( object pDataIN , out object pDataOUT )
		{
			object[]   _DataIN;

			// A `DBNull` input is sent as the one-element array `{ "" }`. Any other non-array
			// value fails the cast outside the try and escapes as `InvalidCastException`.
			if ( pDataIN is DBNull )
			{
				_DataIN = new object[1];
				_DataIN[0] = "";
			}
			else
			{
				_DataIN = (object[])pDataIN;
			}

			try
			{
				object[]   _DataOUT;

				int _ValRetorno = com.Generic( _DataIN , out _DataOUT);
				pDataOUT = _DataOUT;

				return _ValRetorno;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Unlike the `AS_` data methods, no reconnect is attempted; both failure kinds are
				// reported with the inactivity message.
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}
		public DateTime	BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Two spaces separate the exception type name from the message in this method and
				// in the ones below it.
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}
		public	void		ActualizarSalidas( string pStCodProg )
		{
			try
			{
				com.ActualizarSalidas( pStCodProg );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void BuscarPathProgramaArreglo( object pArrPrograma  , string pStParams , string pStTipUsua , string pStCodUsua , out object pDataOUT )
		{
			try
			{
				// A non-array `pArrPrograma` throws `InvalidCastException` inside the try, which
				// the general catch reports as a `COMException` with the type name prefixed.
				object[] 	_DataIN = (object[])pArrPrograma;
				object[]   _DataOUT;
				com.BuscarPathProgramaArreglo( _DataIN , pStParams , pStTipUsua , pStCodUsua , out _DataOUT);
				pDataOUT = _DataOUT;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public	int			GenerarRMT( object pDataIN )
		{
			try
			{
				object[] 	_DataIN = (object[])pDataIN;
				return com.GenerarRMT( _DataIN );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}
		
		public	void		AsignaEmpresa( object pDataIN )
		{
			try
			{
				object[] 	_DataIN = (object[])pDataIN;
				com.AsignaEmpresa( _DataIN );
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch(TimeoutException ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}
		#endregion

		#region .. Acceso a Datos ..

		public	int			EjecutarSQL( object pDataIN , out object pDataOUT , out string pStError )
		{
			object[] 	_DataIN;
			object[]   _DataOUT;

			try
			{
				_DataIN = (object[])pDataIN;
				int _ValRetorno = com.EjecutarSQL( _DataIN , out _DataOUT , out pStError );
				pDataOUT = _DataOUT;
				return _ValRetorno;
			}
			catch (System.ServiceModel.FaultException ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// After the reconnect the input is cast again and the call repeated once. A second
				// failure propagates without conversion to `COMException`.
				InicializaServer();
				_DataIN = (object[])pDataIN;
				int _ValRetorno = com.EjecutarSQL( _DataIN, out _DataOUT, out pStError );
				pDataOUT = _DataOUT;
				return _ValRetorno;
			}
			catch(TimeoutException) 
			{
				InicializaServer();
				_DataIN = (object[])pDataIN;
				int _ValRetorno = com.EjecutarSQL( _DataIN, out _DataOUT, out pStError );
				pDataOUT = _DataOUT;
				return _ValRetorno;
			}
			catch (Exception ex)
			{
				//Se lanza un COMException
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Order matters: the channel must exist before the login can be replayed on it. A return
		/// of 1 from the replayed login is treated as a rejected session and raised with the
		/// service's error text.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver( g_valueA , g_valueB );
			if ( ProgramLogin( g_data_in , out g_data_out , out g_Txterror ) == 1 )
				throw new System.Runtime.InteropServices.COMException(g_Txterror);
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}
		#region .. IDisposable Members ..

		public void Dispose()
		{
			if (com != null)
			{
				// Calling `Close` on a faulted WCF channel throws, so a faulted channel is aborted
				// instead; a healthy one is closed so the service can end the session cleanly.
				if (((System.ServiceModel.IClientChannel)com).State == CommunicationState.Faulted)
				{
					((System.ServiceModel.IClientChannel)com).Abort();
				}
				else
				{
					((System.ServiceModel.IClientChannel)com).Close();
				}
			}
		}

		#endregion
	}
}
