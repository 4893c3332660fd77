/*
 * Accepts TCP clients on a background listener thread and serves each one on its own thread, with
 * a private clone of the provider so per-client state is not shared. A serving thread polls its
 * socket, calls the provider whenever data is waiting, and ends when the peer closes, the socket
 * fails or the provider ends the connection, then drops and closes it. ConnectionState keeps a
 * single ended flag, after which reads give 0 and writes give false. Stop only closes the
 * listener; threads already serving clients run until their connections end.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TcpLib
{
    /// <summary>
    /// One accepted client. The provider reads what has arrived, writes replies and may end the
    /// connection.
    /// </summary>
    public class ConnectionState
    {
        /// <summary>
        /// Internal so that Serve can poll the socket and call the provider directly.
        /// </summary>
        internal Socket _conn;
        internal TcpServiceProvider _provider;
        /// <summary>
        /// Serializes Write calls from different threads so that bytes from two messages cannot
        /// interleave.
        /// </summary>
        private readonly object _writeLock = new object();
        /// <summary>
        /// Volatile because EndConnection may run on a different thread from the Serve loop that
        /// reads this flag.
        /// </summary>
        private volatile bool _ended;

        internal ConnectionState(Socket conn, TcpServiceProvider provider)
        {
            _conn = conn;
            _provider = provider;
        }

        /// <summary>
        /// Bytes received and not yet read; 0 once the connection has ended.
        /// </summary>
        public int AvailableData
        {
            get
            {
                if (_ended) return 0;
                // Available throws once the socket is disposed, and the catch turns that into 0.
                try { return _conn.Available; }
                catch { return 0; }
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_ended) return 0;
            try
            {
                // Returning early keeps Receive from blocking, so a 0 result means either nothing
                // was waiting or the connection has ended.
                if (_conn.Available == 0) return 0;
                return _conn.Receive(buffer, offset, count, SocketFlags.None);
            }
            catch
            {
                return 0;
            }
        }

        public bool Write(byte[] buffer, int offset, int count)
        {
            if (_ended) return false;
            try
            {
                lock (_writeLock)
                {
                    int sent = 0;
                    // Send may accept only part of the buffer: with count 1000 and a first Send of
                    // 600, the next call sends the remaining 400 from offset + 600.
                    while (sent < count)
                        sent += _conn.Send(buffer, offset + sent, count - sent, SocketFlags.None);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void EndConnection()
        {
            // A second call returns here, so the socket is shut down only once.
            if (_ended) return;
            _ended = true;
            // Each step is wrapped separately, so a socket the peer has already dropped still gets
            // closed.
            try { _conn.Shutdown(SocketShutdown.Both); } catch { }
            try { _conn.Close(); } catch { }
        }

        internal bool Ended
        {
            get { return _ended; }
        }
    }

    /// <summary>
    /// Listens on a port; every client gets its own clone of the provider and its own thread that
    /// calls OnAcceptConnection, OnReceiveData while data arrives, and OnDropConnection at the end.
    /// </summary>
    public class TcpServer
    {
        private readonly TcpServiceProvider _provider;
        private readonly int _port;
        private TcpListener _listener;
        private Thread _acceptThread;
        private volatile bool _running;

        public TcpServer(TcpServiceProvider provider, int port)
        {
            _provider = provider;
            _port = port;
        }

        /// <summary>
        /// Starts listening; false when the port cannot be taken.
        /// </summary>
        public bool Start()
        {
            // Calling Start while the server is already running does not create a second listener.
            if (_running) return true;
            try
            {
                _listener = new TcpListener(IPAddress.Any, _port);
                _listener.Start();
            }
            catch (Exception)
            {
                // A listener that failed to start is stopped and cleared, so Start can be tried
                // again.
                try { _listener?.Stop(); } catch { }
                _listener = null;
                return false;
            }

            _running = true;
            _acceptThread = new Thread(AcceptLoop);
            _acceptThread.IsBackground = true;
            _acceptThread.Name = "TcpServer:" + _port;
            _acceptThread.Start();
            return true;
        }

        public void Stop()
        {
            // Stopping the listener makes the pending AcceptSocket throw, and AcceptLoop leaves
            // through its break.
            _running = false;
            try { _listener?.Stop(); } catch { }
            _listener = null;
        }

        private void AcceptLoop()
        {
            // A local copy, so that Stop setting the field to null cannot break this loop.
            TcpListener listener = _listener;
            while (_running && listener != null)
            {
                Socket conn;
                try
                {
                    conn = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    break;
                }

                // Clone gives each client its own provider instance.
                ConnectionState state = new ConnectionState(conn, (TcpServiceProvider)_provider.Clone());
                Thread t = new Thread(() => Serve(state));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void Serve(ConnectionState state)
        {
            try
            {
                state._provider.OnAcceptConnection(state);
                while (!state.Ended)
                {
                    bool readable;
                    try
                    {
                        // Waits up to 100000 microseconds (0.1 s), so an EndConnection made by the
                        // provider stops this loop within about that long.
                        readable = state._conn.Poll(100000, SelectMode.SelectRead);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    if (!readable)
                        continue;

                    // Readable with data: hand it over, even when the peer has closed after sending.
                    // Readable without data: the peer has closed.
                    if (state.AvailableData > 0)
                        state._provider.OnReceiveData(state);
                    else
                        break;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs once on every exit path and before the socket is closed; its exceptions are
                // ignored so that EndConnection still runs.
                try { state._provider.OnDropConnection(state); } catch { }
                state.EndConnection();
            }
        }
    }
}
