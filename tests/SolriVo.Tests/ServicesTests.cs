/*
 * Exercises the service container: lazy creation done once, InitializeServices building what
 * remains and raising ServicesIntitialized, a single creation under concurrent requests,
 * KeyNotFoundException for an unregistered type, and SolriVos choosing its container through the
 * location provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolriVo.Core.Services;
using SolriVo.Core.Services.LoggingService;
using SolriVo.Core.Services.ServiceContainer;
using Xunit;

namespace SolriVo.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void ContainerCreatesLazilyOnceAndInitializesAll()
        {
            var container = new ServiceContainer();
            var created = new List<string>();
            // The creators record their order, so the test can see when each service is built.
            container.RegisterService<IList<int>>(() => { created.Add("list"); return new List<int>(); });
            container.RegisterService<ILoggingService>(() => { created.Add("logging"); return new LoggingService(); });
            var raised = false;
            container.ServicesIntitialized += (sender, args) => raised = true;

            Assert.True(container.IsServiceRegistered<IList<int>>());
            // Registering a service builds nothing.
            Assert.Empty(created);
            // Two requests give one instance and run the creator only once.
            Assert.Same(container.GetService<IList<int>>(), container.GetService<IList<int>>());
            Assert.Equal(new[] { "list" }, created);

            container.InitializeServices();
            // Blocks until initialization is over, so the assertions below see its result.
            container.WaitForServiceInitialized();

            // Initialization builds only the logging service and leaves the list that was already
            // built alone.
            Assert.Equal(new[] { "list", "logging" }, created);
            Assert.True(raised);
            Assert.True(container.IsServicesInitialized);
        }

        [Fact]
        public async Task ConcurrentRequestsCreateAServiceOnce()
        {
            var created = 0;
            var creating = new ManualResetEventSlim();
            // Counts calls, signals that creation began, and sleeps 200 ms so that a second
            // request arrives while the first is still creating.
            Func<object> slowCreator = () => { Interlocked.Increment(ref created); creating.Set(); Thread.Sleep(200); return new List<int>(); };
            var container = new ServiceContainer();
            container.RegisterService<IList<int>>(slowCreator);
            // Two parties, so both tasks call GetService at about the same time.
            var start = new Barrier(2);
            Func<IList<int>> request = () => { start.SignalAndWait(); return container.GetService<IList<int>>(); };

            var first = Task.Run(request);
            var second = Task.Run(request);

            Assert.Same(await first, await second);
            Assert.Equal(1, created);

            // Second case: InitializeServices runs while a GetService is still creating, and must
            // reuse that result.
            var initialized = new ServiceContainer();
            initialized.RegisterService<IList<int>>(slowCreator);
            created = 0;
            creating.Reset();
            var requested = Task.Run(() => initialized.GetService<IList<int>>());
            // Waits until the creator has started before initializing.
            creating.Wait();

            initialized.InitializeServices();

            Assert.Same(await requested, initialized.GetService<IList<int>>());
            Assert.Equal(1, created);
        }

        [Fact]
        public void UnregisteredServiceThrows()
        {
            var container = new ServiceContainer();

            Assert.False(container.IsServiceRegistered<ILoggingService>());
            Assert.Throws<KeyNotFoundException>(() => container.GetService<ILoggingService>());
        }

        [Fact]
        public void LocationProviderChoosesTheContainer()
        {
            // Kept so the finally block can restore the global container for other tests.
            var original = SolriVos.Current;
            var other = new ServiceContainer();
            var logging = new LoggingService();
            other.RegisterService<ILoggingService>(() => logging);
            try
            {
                SolriVos.SetLocationProvider(() => other);

                Assert.Same(other, SolriVos.Current);
                Assert.Same(logging, SolriVos.GetService<ILoggingService>());
            }
            finally
            {
                SolriVos.SetLocationProvider(() => original);
            }
            // After the restore, the original container answers with its own logging service.
            Assert.NotSame(logging, SolriVos.GetService<ILoggingService>());
        }
    }
}
