/*
 * Lets only one copy of the app run. Init takes a named system mutex. The first process also hosts
 * a named-pipe WCF service. Any later process calls that service so the first one shows its main
 * window, and Init then returns false. Dispose releases the mutex and tears down whichever service
 * or client was created.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Velvotro.Core;
using System.ServiceModel;

namespace Velvotro.Common
{
    internal sealed class SingleInstanceHelper : IDisposable
    {
        private Mutex _instanceMutex;
        private bool _isSingleInstance;
        private SingleInstanceService _singleInstanceService;
        private SingleInstanceServiceClient _singleInstanceServiceClient;

        public bool Init()
        {
            // Asks for initial ownership; _isSingleInstance is true only if this call created the
            // mutex, and only then does this thread own it.
            _instanceMutex = new Mutex(true, "Velvotro.Mutex", out _isSingleInstance);
            if (_isSingleInstance)
            {
                try
                {
                    _singleInstanceService = new SingleInstanceService();
                    return true;
                }
                catch (Exception e)
                {
                    AppCore.Log.Error(e, "Failed to start single instance service");
                    // Still true: this process is the only instance, but later ones cannot signal
                    // it.
                    return true;
                }
            }
            try
            {
                _singleInstanceServiceClient = new SingleInstanceServiceClient();
                _singleInstanceServiceClient.SendSignalToFirstInstance();
                return false;
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, "Failed to send signal to the first instance");
                // False even on failure, since another instance holds the mutex.
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                // Releasing a mutex this thread does not own throws, so only the creator releases
                // it, and it must do so on the thread that called Init.
                if (_isSingleInstance)
                {
                    _instanceMutex.ReleaseMutex();
                }
                _instanceMutex.Dispose();
                _singleInstanceService?.Dispose();
                _singleInstanceServiceClient?.Abort();
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, "Failed to dispose single instance helper");
            }
        }

        /// <summary>
        /// Single instance mode is required because the host is given this object rather than a
        /// type.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class SingleInstanceService : ISingleInstanceService, IDisposable
        {
            private readonly ServiceHost _host;

            public SingleInstanceService()
            {
                // Must match the address the client connects to.
                _host = new ServiceHost(this, new Uri("net.pipe://localhost/Velvotro.SingleInstanceService"));
                _host.Open();
            }

            public void SendSignalToFirstInstance()
            {
                Application.Current?.MainWindow?.Show();
            }

            public void Dispose()
            {
                _host.Abort();
            }
        }

        private sealed class SingleInstanceServiceClient : ClientBase<ISingleInstanceService>
        {
            public SingleInstanceServiceClient()
                : base(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/Velvotro.SingleInstanceService"))
            {
            }

            public void SendSignalToFirstInstance()
            {
                Channel.SendSignalToFirstInstance();
            }
        }
        [ServiceContract]
        public interface ISingleInstanceService
        {
            [OperationContract(IsOneWay = true)]
            void SendSignalToFirstInstance();
        }
    }
}
