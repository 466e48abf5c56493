using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the WCF channel to the application server: valueA is the server's host, valueB its
	/// port, and the address ends in the contract's name.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string valueA, string valueB)
		{
			// The contract requires a session, and net.tcp gives one.
			var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
			Channel = factory.CreateChannel();
		}
	}
}
