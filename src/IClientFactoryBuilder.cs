/*
 * Fluent setup step returned by ClientFactory.Prepare. Set may be chained, and Build returns the
 * factory.
 */
using System;
using TelroVo.OneClick.Connector.Services;

namespace TelroVo.OneClick.Connector
{
    public interface IClientFactoryBuilder
    {
        IClientFactoryBuilder Set(Action<IServiceCollection> services);

        ClientFactory Build();
    }
}
