using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using SolriVo.Interface;
using SolriVo.Core.Properties;
using SolriVo.Core.Services.SolriVo;

namespace SolriVo.Core.Services.WcfHostService 
{
    /// <summary>
    /// Service for hosting the SolriVo
    /// </summary>
    /// <seealso cref="IWcfHostService" />
    public class WcfHostService : IWcfHostService
    {
        #region Properties

        private ServiceHost host;
        /// <summary>
        /// Gets the endpoint address for the SolriVo
        /// </summary>
        private Uri EndpointAddress => new Uri($"net.tcp://localhost:{Port}/SolriVo");

        /// <summary>
        /// Gets or sets the port, where the SolriVo will start
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets a value indicating whether the SolriVo is running for responding to requests from clients.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning { get; private set; }
        #endregion

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            Log.Info("Starting WcfHostService...");
            
            // EndpointAddress is built from Port at this point, so Port must be set before Start;
            // changing Port afterwards does not move an open host.
            host = new ServiceHost(typeof(Services.SolriVo.SolriVo), EndpointAddress);

            var mdb = new ServiceMetadataBehavior();
            // Reflection lets the same code run where the property is missing; there the behavior
            // is added with the exporter's default policy version.
            mdb.MetadataExporter.GetType().GetProperty("PolicyVersion")?.SetValue(mdb.MetadataExporter, PolicyVersion.Policy15); // Mono's MetadataExporter has no PolicyVersion
            host.Description.Behaviors.Add(mdb);
            
            // IsRunning becomes true only after Open returns; if Open throws, IsRunning keeps its
            // previous value.
            host.Open();
            IsRunning = true;
            
            Log.Info($"WcfHostService started on {EndpointAddress}");
        }


        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            Log.Info("Stopping WcfHostService...");

            // Without a prior Start there is no host, so Close is skipped and IsRunning still
            // becomes false. The field keeps the closed host until Start replaces it.
            host?.Close();
            IsRunning = false;
            
            Log.Info("WcfHostService stopped");
        }

    }
}
