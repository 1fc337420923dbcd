/*
 * Runs the KNmPdipr client against a ServidorAplicaciones host opened in this process on a
 * loopback port, so every call crosses a real net.tcp channel. The static fields pick a free port
 * and open one shared host the first time the class is used. Each test builds its own client
 * through Crear, or through Conectar to also log in, and compares results with what the server
 * computes from its inputs. Server faults, a missing login and wrong argument types are all
 * expected to surface as COMException.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPdiprBD;
using Xunit;

public class KNmPdiprTests
{
	/// <summary>
	/// Puerto must stay above Host: static initializers run in text order, so otherwise Host would
	/// read Puerto while it is still 0.
	/// </summary>
	private static readonly int Puerto = PuertoLibre();
	/// <summary>
	/// Host is never read; its initializer opens the server together with Puerto's.
	/// </summary>
	private static readonly ServiceHost Host = ServidorAplicaciones.Abrir( Puerto );

	private static int PuertoLibre()
	{
		// Port 0 lets the system pick a free port; the listener is stopped at once so the server
		// can bind that port.
		var escucha = new TcpListener( IPAddress.Loopback , 0 );
		escucha.Start();
		int puerto = ( (IPEndPoint)escucha.LocalEndpoint ).Port;
		escucha.Stop();
		return puerto;
	}

	private static KNmPdipr Crear( int puerto )
	{
		var knm = new KNmPdipr();
		knm.Set_Appserver( "localhost" , puerto.ToString() );
		return knm;
	}

	private static KNmPdipr Conectar( int puerto = 0 )
	{
		// Port 0 means the shared host; the assert makes a failed login fail the test here.
		var knm = Crear( puerto == 0 ? Puerto : puerto );
		object datos;
		string error;
		Assert.Equal( 0 , knm.ProgramLogin( new object[] { "ana" , "secreto" } , out datos , out error ) );
		return knm;
	}

	[Fact]
	public void ProgramLogin_DevuelveElUsuario_OElErrorDelServidor()
	{
		var knm = Crear( Puerto );
		object datos;
		string error;
		Assert.Equal( 0 , knm.ProgramLogin( new object[] { "ana" , "secreto" } , out datos , out error ) );
		Assert.Equal( new object[] { "ana" } , (object[])datos );

		// A fresh client is used because the server rejects an empty password with code 1 and its
		// error text.
		Assert.Equal( 1 , Crear( Puerto ).ProgramLogin( new object[] { "ana" , "" } , out datos , out error ) );
		Assert.Equal( "Falta el usuario o la contraseña" , error );
	}

	[Fact]
	public void AS_ApplyUpdates_Y_AS_GetRecords_GuardanYLeenRegistros()
	{
		var knm = Conectar();
		int errores, registros;
		object owner = null, parametros = DBNull.Value;
		foreach ( var registro in new[] { "Ana Perez" , "Luis Gomez" } )
		{
			// The server returns null, and the client is expected to hand it back as DBNull.Value.
			// Each test uses its own provider name because the server keeps providers in one
			// static dictionary shared by all sessions.
			Assert.Equal( DBNull.Value , knm.AS_ApplyUpdates( "lectura" , registro , 0 , out errores , ref owner ) );
			Assert.Equal( 0 , errores );
		}
		// Count 1 keeps only the first of the two stored records; parametros goes in as
		// DBNull.Value and is expected back as an empty string.
		Assert.Equal( "Ana Perez" , knm.AS_GetRecords( "lectura" , 1 , out registros , 0 , null , ref parametros , ref owner ) );
		Assert.Equal( 1 , registros );
		Assert.Equal( "" , parametros );
	}

	[Fact]
	public void OtrasLlamadasDeProveedor()
	{
		var knm = Conectar();
		int errores;
		object owner = null;
		knm.AS_ApplyUpdates( "otras" , "a" , 0 , out errores , ref owner );
		knm.AS_ApplyUpdates( "otras" , "b" , 0 , out errores , ref owner );

		Assert.Contains( "otras" , ( (string)knm.AS_GetProviderNames() ).Split( ',' ) );
		// On this server AS_GetParams gives the record count, so 2 after the two updates;
		// RowRequest 1 is the second record, "b".
		Assert.Equal( 2 , knm.AS_GetParams( "otras" , ref owner ) );
		Assert.Equal( "b" , knm.AS_RowRequest( "otras" , 1 , 0 , ref owner ) );
		// The server joins Data with commas, so DBNull.Value is expected to come back as empty
		// text.
		Assert.Equal( "" , knm.AS_DataRequest( "otras" , DBNull.Value ) );
		Assert.Equal( "x,y" , knm.AS_DataRequest( "otras" , new object[] { "x" , "y" } ) );

		object parametros = null;
		// AS_Execute removes the records equal to the command text and returns how many it removed
		// in parametros: "a" matches one, which leaves one record.
		knm.AS_Execute( "otras" , "a" , ref parametros , ref owner );
		Assert.Equal( 1 , parametros );
		Assert.Equal( 1 , knm.AS_GetParams( "otras" , ref owner ) );
	}

	[Fact]
	public void LlamadasDelServidor()
	{
		var knm = Conectar();
		object salida;
		knm.AsignaEmpresa( new object[] { "E01" } );
		// Generic returns how many items arrived, so DBNull.Value counts as one item, echoed as ""
		// after the session's user and the company set just before.
		Assert.Equal( 1 , knm.Generic( DBNull.Value , out salida ) );
		Assert.Equal( new object[] { "ana" , "E01" , "" } , (object[])salida );

		Assert.InRange( knm.BuscarFechaServidor() , DateTime.Now.AddMinutes( -1 ) , DateTime.Now.AddMinutes( 1 ) );
		// Each program name becomes name + ".exe " + the parameters.
		knm.BuscarPathProgramaArreglo( new object[] { "NM01" } , "-p" , "A" , "ana" , out salida );
		Assert.Equal( new object[] { "NM01.exe -p" } , (object[])salida );
		Assert.Equal( 2 , knm.GenerarRMT( new object[] { 1 , 2 } ) );
		knm.ActualizarSalidas( "NM01" );
	}

	[Fact]
	public void EjecutarSQL_DevuelveLasFilas_OElErrorDelServidor()
	{
		var knm = Conectar();
		object salida;
		string error;
		// The server echoes the statement as its output rows; an empty statement gives code 1 and
		// the error text.
		Assert.Equal( 0 , knm.EjecutarSQL( new object[] { "SELECT 1" } , out salida , out error ) );
		Assert.Equal( new object[] { "SELECT 1" } , (object[])salida );
		Assert.Equal( "" , error );

		Assert.Equal( 1 , knm.EjecutarSQL( new object[] { "" } , out salida , out error ) );
		Assert.Equal( "La sentencia SQL está vacía" , error );
	}

	[Fact]
	public void ReconectaYRepiteElLogin_TrasReiniciarElServidor()
	{
		// A private host on its own port, so aborting it leaves the shared host alone.
		int puerto = PuertoLibre();
		var host = ServidorAplicaciones.Abrir( puerto );
		var knm = Conectar( puerto );
		int errores, registros;
		object owner = null, parametros = DBNull.Value, salida;
		string error;
		knm.AS_ApplyUpdates( "reconexion" , "r1" , 0 , out errores , ref owner );

		// Abort drops the session, and the new host's session has no user, so the next call
		// succeeds only if the client reconnects and logs in again; r1 survives because providers
		// live in a static dictionary, not in the host.
		host.Abort();
		host = ServidorAplicaciones.Abrir( puerto );
		Assert.Equal( 0 , knm.EjecutarSQL( new object[] { "SELECT 1" } , out salida , out error ) );

		host.Abort();
		host = ServidorAplicaciones.Abrir( puerto );
		Assert.Equal( "r1" , knm.AS_GetRecords( "reconexion" , -1 , out registros , 0 , "" , ref parametros , ref owner ) );

		host.Abort();
		host = ServidorAplicaciones.Abrir( puerto );
		// After the third restart Generic is expected to fail with the inactivity message instead
		// of reconnecting.
		var ex = Assert.Throws<COMException>( () => knm.Generic( DBNull.Value , out salida ) );
		Assert.Contains( "El tiempo de inactividad ha sido superado" , ex.Message );

		// Calling Set_Appserver twice must still leave exactly one established connection to the
		// port.
		knm.Set_Appserver( "localhost" , puerto.ToString() );
		knm.Set_Appserver( "localhost" , puerto.ToString() );
		Assert.Single( IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections() , c => c.RemoteEndPoint.Port == puerto && c.State == TcpState.Established );
		host.Abort();
	}

	[Fact]
	public void LosFallosLleganComoCOMException()
	{
		object owner = null, salida;
		string error;
		// Each lambda builds a new client; the last one passes a string where the server takes an
		// object array, and the name of the cast exception is expected in the message.
		Assert.Contains( "Proveedor desconocido: no_existe" , Assert.Throws<COMException>( () => Conectar().AS_GetParams( "no_existe" , ref owner ) ).Message );
		Assert.Contains( "La sesión no ha hecho ProgramLogin" , Assert.Throws<COMException>( () => Crear( Puerto ).BuscarFechaServidor() ).Message );
		Assert.Contains( "System.InvalidCastException" , Assert.Throws<COMException>( () => Conectar().EjecutarSQL( "SELECT 1" , out salida , out error ) ).Message );
	}

	[Fact]
	public void Dispose_CierraElCanal()
	{
		var knm = Conectar();
		// After Dispose the channel is closed, and any call is expected to fail as COMException.
		knm.Dispose();
		Assert.Throws<COMException>( () => knm.BuscarFechaServidor() );
	}
}
