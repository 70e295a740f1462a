/*
 * Builds clients through a short chain. Prepare picks the configuration for an environment, Set
 * lets the caller replace services, and Build returns the factory, whose CreateClient makes
 * clients. Every client from one factory shares its configuration and its single
 * ServiceCollection, so they also share one token store and one logger factory.
 */
using Microsoft.Extensions.Logging;
using System;
using TelroVo.OneClick.Connector.Model;
using TelroVo.OneClick.Connector.Services;
using TelroVo.OneClick.Connector.Services.Default;

namespace TelroVo.OneClick.Connector
{
    public class ClientFactory : IClientFactoryBuilder
    {
        private Configuration _configuration;
        private ServiceCollection _serviceCollection;

        private ClientFactory()
        {
            _serviceCollection = new ServiceCollection();
        }

        public IClient CreateClient(Credentials credentials)
        {
            return new Client(_configuration, _serviceCollection, credentials);
        }

        public static IClientFactoryBuilder Prepare(Environments environment)
        {
            var factory = new ClientFactory();
            factory.Configure(environment);

            return factory;
        }

        /// <summary>
        /// Explicit implementation, reachable only through IClientFactoryBuilder. The callback gets
        /// the live collection, so a replaced token store or dialog service also reaches clients
        /// that already exist.
        /// </summary>
        IClientFactoryBuilder IClientFactoryBuilder.Set(Action<IServiceCollection> services)
        {
            services(_serviceCollection);

            return this;
        }

        ClientFactory IClientFactoryBuilder.Build()
        {
            return this;
        }

        /// <summary>
        /// Any value outside the four cases leaves _configuration null.
        /// </summary>
        private void Configure(Environments environment)
        {
            switch (environment)
            {
                default:
                    break;
                case Environments.Local:
                    _configuration = Configuration.ForDeveloper();
                    break;
                case Environments.Test:
                    _configuration = Configuration.ForTest();
                    break;
                case Environments.Staging:
                    _configuration = Configuration.ForStaging();
                    break;
                case Environments.Live:
                    _configuration = Configuration.ForLive();
                    break;
            }
        }
    }
}
