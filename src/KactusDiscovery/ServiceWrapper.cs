using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://{host}:{port}/. Each
    /// wrapper has a factory and a channel of its own, so each one starts a new session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        #region "Constructor"

        private T g_Channel;

        /// <summary>
        /// pHost is the server's host name and pPuerto its TCP port.
        /// </summary>
        public ServiceWrapper(string pHost, string pPuerto)
        {
            ChannelFactory<T> lFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                               new EndpointAddress("net.tcp://" + pHost + ":" + pPuerto + "/"));
            g_Channel = lFactory.CreateChannel();
        }

        #endregion

        public T Channel
        {
            get { return g_Channel; }
        }
    }
}
