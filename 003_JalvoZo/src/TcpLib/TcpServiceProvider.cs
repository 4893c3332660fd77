using System;
using System.Net.Sockets;
using System.Net.Security;

namespace TcpLib
{
    /// <summary>
    /// Base for connection callbacks; Clone throws here, so every derived class must override it.
    /// </summary>
    public abstract class TcpServiceProvider : ICloneable
    {
        public abstract void OnAcceptConnection(ConnectionState state);

        public abstract void OnReceiveData(ConnectionState state);

        public abstract void OnDropConnection(ConnectionState state);

        public virtual object Clone()
        {
            // derived classes must override the Clone method
            throw new Exception("Derived clases must override Clone method.");
        }
    }
}
