// Stand-in for the application server behind IAppServerWcfService, which is a whole server over
// databases. It keeps records in memory as text and answers from what it is sent; it has no
// database, runs no SQL and checks no password.

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPdiprBD.ServiceReference;

namespace AppServer
{
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession , IncludeExceptionDetailInFaults = true )]
	public class ServidorAplicaciones : IAppServerWcfService
	{
		private static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();
		private string usuario;
		private object empresa;

		public static ServiceHost Abrir( int puerto )
		{
			var host = new ServiceHost( typeof( ServidorAplicaciones ) );
			host.AddServiceEndpoint( typeof( IAppServerWcfService ) , new NetTcpBinding( SecurityMode.None ) , "net.tcp://localhost:" + puerto + "/KNmPdipr" );
			host.Open();
			return host;
		}

		public static void Main( string[] args )
		{
			Abrir( int.Parse( args[0] ) );
			Console.WriteLine( "Servidor de aplicaciones escuchando en net.tcp://localhost:" + args[0] + "/KNmPdipr" );
			Thread.Sleep( Timeout.Infinite );
		}

		private void ValidarSesion()
		{
			if ( usuario == null )
				throw new FaultException( "La sesión no ha hecho ProgramLogin" );
		}

		private List<string> Proveedor( string ProviderName , bool crear )
		{
			ValidarSesion();
			List<string> registros;
			if ( !Proveedores.TryGetValue( ProviderName , out registros ) )
			{
				if ( !crear )
					throw new FaultException( "Proveedor desconocido: " + ProviderName );
				registros = Proveedores[ProviderName] = new List<string>();
			}
			return registros;
		}

		public object AS_ApplyUpdates( string ProviderName , object Delta , int MaxErrors , out int ErrorCount , ref object OwnerData )
		{
			lock ( Proveedores )
				Proveedor( ProviderName , true ).Add( Convert.ToString( Delta ) );
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords( string ProviderName , int Count , out int RecsOut , int Options , string CommandText , ref object[] Params , ref object OwnerData )
		{
			lock ( Proveedores )
			{
				var registros = Proveedor( ProviderName , false ).Where( r => r.Contains( CommandText ) );
				if ( Count >= 0 )
					registros = registros.Take( Count );
				var lista = registros.ToList();
				RecsOut = lista.Count;
				return string.Join( "\n" , lista );
			}
		}

		public object AS_DataRequest( string ProviderName , object[] Data )
		{
			ValidarSesion();
			return string.Join( "," , Data );
		}

		public object AS_GetProviderNames()
		{
			ValidarSesion();
			lock ( Proveedores )
				return string.Join( "," , Proveedores.Keys.OrderBy( n => n , StringComparer.Ordinal ) );
		}

		public object AS_GetParams( string ProviderName , ref object OwnerData )
		{
			lock ( Proveedores )
				return Proveedor( ProviderName , false ).Count;
		}

		public object AS_RowRequest( string ProviderName , object Row , int RequestType , ref object OwnerData )
		{
			lock ( Proveedores )
				return Proveedor( ProviderName , false )[Convert.ToInt32( Row )];
		}

		public void AS_Execute( string ProviderName , string CommandText , ref object Params , ref object OwnerData )
		{
			lock ( Proveedores )
				Params = Proveedor( ProviderName , false ).RemoveAll( r => r == CommandText );
		}

		public int ProgramLogin( object[] pDataIN , out object[] pDataOUT , out string pStError )
		{
			pDataOUT = new object[0];
			if ( pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty( Convert.ToString( pDataIN[0] ) ) || string.IsNullOrEmpty( Convert.ToString( pDataIN[1] ) ) )
			{
				pStError = "Falta el usuario o la contraseña";
				return 1;
			}
			usuario = Convert.ToString( pDataIN[0] );
			pStError = "";
			pDataOUT = new object[] { usuario };
			return 0;
		}

		public int Generic( object[] pDataIN , out object[] pDataOUT )
		{
			ValidarSesion();
			pDataOUT = new object[] { usuario , empresa }.Concat( pDataIN ).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			ValidarSesion();
			return DateTime.Now;
		}

		public void ActualizarSalidas( string pStCodProg )
		{
			ValidarSesion();
			Console.WriteLine( "Salida del programa " + pStCodProg + " por " + usuario );
		}

		public void BuscarPathProgramaArreglo( object[] pArrPrograma , string pStParams , string pStTipUsua , string pStCodUsua , out object[] pDataOUT )
		{
			ValidarSesion();
			pDataOUT = pArrPrograma.Select( p => (object)( p + ".exe " + pStParams ) ).ToArray();
		}

		public int GenerarRMT( object[] pDataIN )
		{
			ValidarSesion();
			return pDataIN.Length;
		}

		public void AsignaEmpresa( object[] pDataIN )
		{
			ValidarSesion();
			empresa = pDataIN[0];
		}

		public int EjecutarSQL( object[] pDataIN , out object[] pDataOUT , out string pStError )
		{
			ValidarSesion();
			if ( string.IsNullOrEmpty( Convert.ToString( pDataIN[0] ) ) )
			{
				pDataOUT = new object[0];
				pStError = "La sentencia SQL está vacía";
				return 1;
			}
			pDataOUT = pDataIN;
			pStError = "";
			return 0;
		}
	}
}
