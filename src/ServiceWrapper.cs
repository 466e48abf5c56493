using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the WCF channel to the application server: servidor is the server's host, puerto its
	/// port, and the address ends in the contract's name.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string servidor, string puerto)
		{
			// The contract requires a session, and net.tcp gives one.
			var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
			Channel = factory.CreateChannel();
		}
	}
}
