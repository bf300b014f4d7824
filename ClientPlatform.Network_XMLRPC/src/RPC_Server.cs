using System;
using System.Net;
using System.Threading;

namespace ClientPlatform.Network_XMLRPC
{
    public static class ClientPorts
    {
        /// <summary>
        /// The port the calibration software sends its XML-RPC requests to.
        /// </summary>
        public const int RPC_PORT = 8999;
    }

    /// <summary>
    /// The XML-RPC server: an HTTP listener on the port that hands each request to a
    /// ClientIII_Listener working on the command queue.
    /// </summary>
    public class RPC_Server : INetworkClient
    {
        private readonly HttpListener _Listener = new HttpListener();
        private Thread _ListenThread;

        public RPC_Server(int port)
        {
            _Listener.Prefixes.Add("http://+:" + port + "/");
        }

        public void StartServer(CommandQueue commandQueue)
        {
            _Listener.Start();
            _ListenThread = new Thread(() => Listen(commandQueue)) { IsBackground = true, Name = "XML-RPC server" };
            _ListenThread.Start();
        }

        /// <summary>
        /// Each request is answered on a thread of its own, since it waits for its command.
        /// </summary>
        private void Listen(CommandQueue commandQueue)
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        new ClientIII_Listener(commandQueue).ProcessRequest(context);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                    }
                });
            }
        }

        public void Stop()
        {
            _Listener.Close();
            _ListenThread?.Join();
        }
    }
}
