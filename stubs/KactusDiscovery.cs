// Stand-in for the library that opens the channel to the application server, which is not served.
// valueA is the server's host and valueB its port; the channel is a real net.tcp channel.

using System.ServiceModel;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper( string valueA , string valueB )
		{
			var factory = new ChannelFactory<T>( new NetTcpBinding( SecurityMode.None ) , "net.tcp://" + valueA + ":" + valueB + "/KNmPdipr" );
			Channel = factory.CreateChannel();
		}
	}
}
