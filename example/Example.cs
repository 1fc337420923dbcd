// Does a COM client's part: Example.exe HOST PORT USER PASSWORD [RECORD...]

using System;
using KNmPdiprBD;

public static class Example
{
	public static int Main( string[] args )
	{
		var knm = new KNmPdipr();
		// args[0] is the host and args[1] the port, both passed as text.
		knm.Set_Appserver( args[0] , args[1] );

		object datos;
		string error;
		// A nonzero result prints the server's error text and ends the run with exit code 1.
		int resultado = knm.ProgramLogin( new object[] { args[2] , args[3] } , out datos , out error );
		Console.WriteLine( "ProgramLogin: " + resultado );
		if ( resultado != 0 )
		{
			Console.WriteLine( error );
			return 1;
		}
		Console.WriteLine( "Fecha del servidor: " + knm.BuscarFechaServidor() );

		int errores, registros;
		object owner = null, parametros = DBNull.Value;
		// Each argument after the password is stored as one record of provider clientes.
		for ( int i = 4; i < args.Length; i++ )
			knm.AS_ApplyUpdates( "clientes" , args[i] , 0 , out errores , ref owner );
		// Count -1 reads every record; registros receives how many came back.
		Console.WriteLine( knm.AS_GetRecords( "clientes" , -1 , out registros , 0 , "" , ref parametros , ref owner ) );
		Console.WriteLine( "Registros: " + registros );

		knm.Dispose();
		return 0;
	}
}
