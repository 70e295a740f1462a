using System;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services
{
    public interface ILoginView : IDisposable
    {
        /// <summary>
        /// Hands each login the user enters to validate and shows the Error of a failed answer;
        /// true after an answer without error, false when the user cancels.
        /// </summary>
        bool Show(Func<LoginData, Task<AuthorizationResponse>> validate);
    }
}
