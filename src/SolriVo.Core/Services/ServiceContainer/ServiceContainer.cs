/*
 * Keeps one creator delegate per service type and builds each service lazily, at most once per
 * type, caching the instance in a second dictionary. GetService checks that the type is
 * registered, then uses double-checked locking on that type's creator before running it.
 * InitializeServices builds every registered service the same way, sets IsServicesInitialized and
 * raises ServicesIntitialized. WaitForServiceInitialized polls that flag, blocking on a mutex that
 * InitializeServices holds while it runs.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using SolriVo.Interface;
using SolriVo.Core.Properties;

namespace SolriVo.Core.Services.ServiceContainer 
{
    /// <summary>
    /// The service container responsible for providing services to SolriVo consumers
    /// </summary>
    public class ServiceContainer : IServiceContainer 
    {
        /// <summary>
        /// Held by InitializeServices for its whole run, so waiters block on it instead of
        /// spinning.
        /// </summary>
        private readonly Mutex serviceInitializationMutex = new Mutex();
        /// <summary>
        /// Each creator delegate also serves as the lock object for building its own service.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> registeredServices = new Dictionary<Type, Func<object>>();
        /// <summary>
        /// A type appears here only after its creator has returned.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Gets a value indicating whether the services have been initialized
        /// </summary>
        public bool IsServicesInitialized { get; private set; }

        /// <summary>Registers the service in the container</summary>
        /// <param name="serviceCreator">The service creator.</param>
        /// <typeparam name="T">Which interface the service implements</typeparam>
        public void RegisterService<T>(Func<object> serviceCreator) 
        {
            lock (registeredServices) 
            {
                // Dictionary.Add throws ArgumentException if the same type is registered twice.
                registeredServices.Add(typeof(T), serviceCreator);
            }
        }

        /// <summary>Determines whether the service is registered.</summary>
        public bool IsServiceRegistered<T>() 
        {
            var serviceType = typeof(T);

            bool result;
            lock (registeredServices) 
            {
                result = registeredServices.ContainsKey(serviceType);
            }

            return result;

        }

        /// <summary>Gets the instatiated service.</summary>
        public T GetService<T>() 
        {
            var serviceType = typeof(T);

            bool isRegistered;
            lock (registeredServices) 
            {
                isRegistered = registeredServices.ContainsKey(serviceType);
            }

            if (isRegistered) 
            {
                bool serviceInstantiated;
                lock (services) 
                {
                    serviceInstantiated = services.ContainsKey(serviceType);
                }

                // Fast path: an already built service is returned without taking the creator lock.
                if (!serviceInstantiated) 
                {
                    // Locking per creator lets different services be built at the same time, while
                    // two callers asking for the same type wait on each other.
                    lock (registeredServices[serviceType])
                    {
                        lock (services)
                        {
                            // Checked again inside the creator lock because another thread may
                            // have finished building this service after the first check.
                            serviceInstantiated = services.ContainsKey(serviceType);
                        }

                        if (!serviceInstantiated)
                        {
                            // The creator runs without holding the services lock, so other threads
                            // can still read services that are already built.
                            var service = registeredServices[serviceType]();

                            lock (services)
                            {
                                services[serviceType] = service;
                            }
                        }
                    }
                }

                lock (services)
                {
                    return (T) services[serviceType];
                }
                
            }
            
            // For example, GetService<IFoo>() with no earlier RegisterService<IFoo> ends here.
            throw new KeyNotFoundException($"No service registered for type {serviceType}");
        }

        /// <summary>
        /// Initializes all registered services
        /// </summary>
        public void InitializeServices() 
        {
            Log.Info("Initializing all SolriVos...");
            serviceInitializationMutex.WaitOne();

            // Holding this lock for the whole loop also blocks RegisterService and the
            // registration check in GetService until every service is built.
            lock (registeredServices)
            {
                foreach (var serviceCreator in registeredServices)
                {
                    lock (serviceCreator.Value)
                    {
                        bool serviceInstantiated;
                        lock (services)
                        {
                            serviceInstantiated = services.ContainsKey(serviceCreator.Key);
                        }

                        // A service that GetService has already built lazily is kept, not
                        // replaced.
                        if (!serviceInstantiated)
                        {
                            var service = serviceCreator.Value();

                            lock (services)
                            {
                                services[serviceCreator.Key] = service;
                            }
                        }
                    }
                }
            }
            
            Log.Info("SolriVos initialized");

            // The flag is set and the event raised before the mutex is released, so a waiter that
            // gets the mutex then sees the flag as true.
            OnServicesIntitialized();
            serviceInitializationMutex.ReleaseMutex();
        }

        /// <summary>Occoures when all services have been initialized</summary>
        public event EventHandler ServicesIntitialized;

        /// <summary>
        /// Called when services has been intitialized.
        /// </summary>
        private void OnServicesIntitialized()
        {
            IsServicesInitialized = true;

            // Handlers receive null as the sender, not the container.
            ServicesIntitialized?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Waits for services to be initialized
        /// </summary>
        public void WaitForServiceInitialized() 
        {
            // While InitializeServices holds the mutex, WaitOne blocks here. If initialization has
            // not started yet, the mutex is free and this polls about every millisecond.
            while (!IsServicesInitialized) 
            {
                serviceInitializationMutex.WaitOne();

                serviceInitializationMutex.ReleaseMutex();
                Thread.Sleep(1);
            }
        }
    }
}
