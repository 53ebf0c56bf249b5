/*
 * Checks that each EspritApiVersion makes the shared factory produce its matching API class, and
 * that a session opened afterwards reads a maximum energy of 20.
 */
using System;
using SolriVo.Core.Services;
using SolriVo.Core.Services.EspritApiFactory;
using SolriVo.Core.Services.EspritApiFactory.EspritApi.x64;
using SolriVo.Core.Services.EspritApiFactory.EspritApi.x86;
using Xunit;
using SolriVoService = SolriVo.Core.Services.SolriVo.SolriVo;

namespace SolriVo.Tests
{
    public class EspritApiFactoryTests
    {
        [Theory]
        [InlineData(EspritApiVersion.x86, typeof(EspritApiX86))]
        [InlineData(EspritApiVersion.x64, typeof(EspritApiX64))]
        public void EachApiVersionOpensASessionOnTheLibrary(EspritApiVersion version, Type apiType)
        {
            var factory = SolriVos.GetService<IEspritApiFactory>();
            factory.SetApiVersion(version);
            Assert.IsType(apiType, factory.CreateEspritApi());

            // The service class is used directly, without WCF, and is disposed at the end.
            using (var solriVo = new SolriVoService())
            {
                solriVo.OpenClient("", "user", "", false, false);
                solriVo.GetSpectrometerConfiguration(1, out var maxEnergy, out _);
                solriVo.CloseClient();

                // The value is read inside the session, before CloseClient ends it.
                Assert.Equal(20u, maxEnergy);
            }
        }
    }
}
