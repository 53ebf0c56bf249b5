using System;
using SolriVo.Core.Properties;
using SolriVo.Core.Services.EspritApiFactory;
using SolriVo.Core.Services.ServiceContainer;
using SolriVo.Core.Services.LoggingService;
using SolriVo.Core.Services.WcfHostService;

namespace SolriVo.Core.Services 
{
    /// <summary>
    /// Static class providing accesss to the different SolriVos 
    /// </summary>
    public static class SolriVos 
    {
        private static readonly IServiceContainer serviceContainer;
        private static Func<IServiceContainer> locationProvider;

        /// <summary>
        /// Gets the current ServiceContainer
        /// </summary>
        public static IServiceContainer Current => locationProvider();

        /// <summary>
        /// Creates the default service container and registers the default services.
        /// </summary>
        static SolriVos() 
        {
            // This order is required. RegisterService goes through Current, which invokes
            // locationProvider, so the provider must be set before the registrations below or they
            // would throw NullReferenceException.
            serviceContainer  = new Services.ServiceContainer.ServiceContainer();
            locationProvider = () => serviceContainer;
            
            // The lambdas are handed to the container; the services are not constructed here.
            RegisterService<ILoggingService>(() => new LoggingService.LoggingService());
            RegisterService<IEspritApiFactory>(() => new EspritApiFactory.EspritApiFactory());
            RegisterService<IWcfHostService>(() => new WcfHostService.WcfHostService());
        }

        /// <summary>
        /// Sets the location provider.
        /// </summary>
        /// <param name="locationProvider">The location provider.</param>
        public static void SetLocationProvider(Func<IServiceContainer> locationProvider)
        {
            // From now on, Current, RegisterService, GetService and InitializeServices all use the
            // returned container. The default services registered in the static constructor stay
            // in the original container only. A null provider makes every later Current access
            // throw.
            SolriVos.locationProvider = locationProvider;
        }

        /// <summary>
        /// Convinience method for registering a service directly in the ServiceContainer
        /// </summary>
        /// <typeparam name="T">Interface of the service</typeparam>
        /// <param name="serviceCreator">Function creating the service, so the service is not created direclty. Services are created when calling InitializeServices.</param>
        public static void RegisterService<T>(Func<object> serviceCreator) where T : class 
        {
            // Current is evaluated on each call, so the target container is whichever one the
            // provider returns at that moment.
            Current.RegisterService<T>(serviceCreator);
        }

        /// <summary>
        /// Convinience method for retrieving a service directly from the ServiceContainer
        /// </summary>
        /// <typeparam name="T">Interface of the service to provide</typeparam>
        /// <returns>Instance of the implementation of the interface</returns>
        public static T GetService<T>() where T : class 
        {
            return Current.GetService<T>();
        }

        /// <summary>
        /// Convinience method for initializing all the registered services direclty in the ServiceContainer
        /// </summary>
        public static void InitializeServices()
        {
            Current.InitializeServices();
        }
    }
}
