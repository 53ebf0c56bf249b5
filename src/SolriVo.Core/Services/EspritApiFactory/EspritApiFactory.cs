using System;
using SolriVo.Core.Properties;
using SolriVo.Core.Services.EspritApiFactory.EspritApi;
using SolriVo.Core.Services.EspritApiFactory.EspritApi.x64;
using SolriVo.Core.Services.EspritApiFactory.EspritApi.x86;

namespace SolriVo.Core.Services.EspritApiFactory
{
    /// <summary>
    /// Factory for creating instances of EspritApi
    /// The EspritApi supports both 32 and 64 bit versions
    /// This factory handles creating the correct version of the API
    /// </summary>
    /// <seealso cref="IEspritApiFactory" />
    public class EspritApiFactory : IEspritApiFactory
    {
        /// <summary>
        ///  Current set API version
        /// </summary>
        private EspritApiVersion espritApiVersion;

        #region Public Methods

        /// <summary>
        ///  Creates a new instance of IEspritApi
        /// </summary>
        /// <returns>Instance of the API matching the current set version</returns>
        public IEspritApi CreateEspritApi()
        {
            Log.Info($"Creating EspritApi version {espritApiVersion}");

            // Until SetApiVersion runs, the field holds the enum's default value. Any value other
            // than x86 or x64 ends in NotSupportedException.
            switch (espritApiVersion)
            {
                case EspritApiVersion.x86:
                    // Every call builds a new instance; nothing is cached between calls.
                    return new EspritApiX86();

                case EspritApiVersion.x64:
                    return new EspritApiX64();

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        ///  Sets the type of API to use
        /// </summary>
        /// <param name="espritApiVersion">The esprit API version.</param>
        public void SetApiVersion(EspritApiVersion espritApiVersion)
        {
            Log.Info($"Setting EspritApiVersion to {espritApiVersion}");
            // Only later CreateEspritApi calls see the new version; instances already created keep
            // their type.
            this.espritApiVersion = espritApiVersion;
        }

        #endregion Public Methods
    }
}
