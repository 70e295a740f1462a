/*
 * Holds the services that a factory's clients share. It starts with a dialog service that has no
 * login view, an in-memory token store and an empty logger factory. Adding a dialog service or
 * token store replaces the current one, while adding a logger provider registers it with the
 * existing factory, so providers accumulate.
 */
using Microsoft.Extensions.Logging;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services.Default
{
    internal class ServiceCollection : IServiceCollection
    {
        public ServiceCollection()
        {
            DialogService = new DefaultDialogService();
            TokenStore = new TransientTokenStore();
            LoggerFactory = new LoggerFactory();
        }

        public IDialogService DialogService { get; private set; }

        public ITokenStore TokenStore { get; private set; }

        public ILoggerFactory LoggerFactory { get; private set; }

        public void Add(IDialogService dialogService)
        {
            DialogService = dialogService;
        }

        public void Add(ITokenStore tokenStore)
        {
            TokenStore = tokenStore;
        }

        public void Add(ILoggerProvider loggerProvider)
        {
            LoggerFactory.AddProvider(loggerProvider);
        }
    }
}
