/*
 * Creates IEspritApi instances, and accepts an EspritApiVersion choice of x86 or x64 through
 * SetApiVersion.
 */
using SolriVo.Core.Services.EspritApiFactory.EspritApi;

namespace SolriVo.Core.Services.EspritApiFactory
{
    public interface IEspritApiFactory
    {
        IEspritApi CreateEspritApi();
        void SetApiVersion(EspritApiVersion espritApiVersion);
    }

    public enum EspritApiVersion
    {
        x86,
        x64
    }
}
