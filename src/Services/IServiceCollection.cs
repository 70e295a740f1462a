/*
 * Registration point for optional services: a dialog service, a token store and logger providers.
 */
using Microsoft.Extensions.Logging;

namespace TelroVo.OneClick.Connector.Services
{
    public interface IServiceCollection
    {
        void Add(IDialogService dialogService);

        void Add(ITokenStore tokenStore);

        void Add(ILoggerProvider loggerProvider);
    }
}
