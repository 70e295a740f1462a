/*
 * Checks two factory behaviours that need no portal: signing in without a dialog service throws a
 * PortalException, and client creation logs the host of each environment. ListLogger is registered
 * as the logger provider and returns itself as every logger, collecting each formatted message in
 * one list.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Exceptions;
using TelroVo.OneClick.Connector.Model;
using Xunit;

namespace TelroVo.OneClick.Connector.Tests
{
    public class ClientFactoryTests
    {
        [Fact]
        public async Task SignInWithoutDialogServiceFails()
        {
            var client = ClientFactory.Prepare(Environments.Local).Build()
                .CreateClient(new Credentials { MemberId = Guid.NewGuid() });

            // The test expects SignInAsync itself to throw rather than return false, and compares
            // the message exactly.
            var ex = await Assert.ThrowsAsync<PortalException>(() => client.SignInAsync());
            Assert.Equal("no login view available!", ex.Message);
        }

        [Theory]
        [InlineData(Environments.Local, "dorrinex.local.example")]
        [InlineData(Environments.Test, "dorrinex.qa.example")]
        [InlineData(Environments.Staging, "dorrinex.preprod.example")]
        [InlineData(Environments.Live, "dorrinex.production.example")]
        public void RegisteredLoggerSeesTheEnvironmentsHost(Environments environment, string host)
        {
            var logger = new ListLogger();
            ClientFactory.Prepare(environment).Set(s => s.Add(logger)).Build()
                .CreateClient(new Credentials());

            // Assert.Contains needs an equal line, so for Test the log must hold 'Creating new
            // Client for dorrinex.qa.example.'.
            Assert.Contains($"Creating new Client for {host}.", logger.Lines);
        }
    }

    /// <summary>
    /// A logger provider that keeps every line it is given.
    /// </summary>
    internal class ListLogger : ILoggerProvider, ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// Keeps only the formatted text; level, event id and exception are dropped.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter) => Lines.Add(formatter(state, exception));

        public void Dispose()
        {
        }
    }
}
