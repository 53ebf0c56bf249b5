using System;

namespace SolriVo.Core.Services.ServiceContainer
{
    /// <summary>
    /// A Service provider designed to be used for internal IOC/DI.
    /// </summary>
    public interface IServiceContainer
    {
        /// <summary>
        /// Services are keyed by the type T they are requested under, so the creator's result must
        /// be assignable to T.
        /// </summary>
        void RegisterService<T>(Func<object> serviceCreator);
        bool IsServiceRegistered<T>();
        T GetService<T>();
        void InitializeServices();
        event EventHandler ServicesIntitialized;
        bool IsServicesInitialized { get; }
        void WaitForServiceInitialized();
    }
}
