/*
 * Plugs the Windows-specific parts into the shared client bootstrapper. It passes the message
 * header delimiter to the base constructor and, when the base asks for them, supplies a Windows
 * monitor observer, a Windows machine fingerprint and an RPC server as the network client.
 */
using System.Threading;
using ClientPlatform.Network_XMLRPC;
using CL3EventAggregator;

namespace ClientPlatform.WindowsClientPlatform
{
    public class WindowsClientBootstrapper : ClientBootstrapper
    {
        private const ushort MESSAGE_HEADER_DELIMITER = 0x0DC8;

        public WindowsClientBootstrapper(SynchronizationContext uiThreadingContext, IClientDBProvider clientDB, ICalLogWriter logWriter, AppPaths paths)
            : base(uiThreadingContext, clientDB, logWriter, paths, MESSAGE_HEADER_DELIMITER)
        { }
        // since different implementations need different functionality
        // create an abstract class to handle the construction
        protected override MonitorObserverBase GetMonitorObserver(IClientDBProvider dbProvider)
        {
            return new WindowMonitorObserver(dbProvider);
        }

        protected override FingerPrint GetMachineFignerprint()
        {
            return new WindowsFingerPrint();
        }

        protected override INetworkClient GetNetworkClient(CommandQueue commandQueue)
        {
            // The server is bound to ClientPorts.RPC_PORT and started with the command queue
            // before it is returned, so the base receives a server that has already been started.
            RPC_Server rpc = new RPC_Server(ClientPorts.RPC_PORT);
            rpc.StartServer(commandQueue);
            return rpc;
        }
    }
}
