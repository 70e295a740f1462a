/*
 * Wires a console login dialog into a client and runs one session with it, with the exit code as
 * the result: 2 for a missing or malformed guid, 1 when a PortalException escapes, 0 after
 * sign-out. The client comes from the chain Prepare, Set, Build, CreateClient.
 * ConsoleDialogService acts as both the dialog service and the one login view it returns,
 * answering the client's validate callback from console input.
 */
using System;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector;
using TelroVo.OneClick.Connector.Exceptions;
using TelroVo.OneClick.Connector.Model;
using TelroVo.OneClick.Connector.Services;

namespace Connector.Example
{
    /// <summary>
    /// Signs the member whose guid is given in against the Local environment, prints the user and the
    /// alternate credential, opens the portal and signs out.
    /// </summary>
    internal class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // Exactly one argument that parses as a Guid is accepted; none, two, or a malformed
            // one all print the usage and give exit code 2.
            if (args.Length != 1 || !Guid.TryParse(args[0], out var memberId))
            {
                Console.WriteLine("usage: Connector.Example <member guid>");
                return 2;
            }

            IClient client = ClientFactory.Prepare(Environments.Local)
                .Set(services => services.Add(new ConsoleDialogService()))
                .Build()
                .CreateClient(new Credentials { MemberId = memberId });
            // Only PortalException is caught; other exceptions leave Main.
            try
            {
                await client.SignInAsync();
                Console.WriteLine($"Signed in: {client.User.Id} {client.User.Name} ({client.User.Type})");

                using (var rest = await client.BuildRestClientAsync())
                {
                    var credential = await rest.GetStringAsync(
                        $"oneclick/api/network/members/{memberId}/alternatecredentials/OnPremise");
                    Console.WriteLine($"Alternate credential: {credential}");
                }

                Console.WriteLine("Opening the portal:");
                await client.OpenPortalAsync();
                Console.WriteLine($"Signed out: {await client.SignOutAsync()}");
                return 0;
            }
            catch (PortalException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }

    /// <summary>
    /// Asks for the login on the console until it succeeds; an empty user name cancels.
    /// </summary>
    internal class ConsoleDialogService : IDialogService, ILoginView
    {
        public ILoginView CreateLoginView() => this;

        public bool Show(Func<LoginData, Task<AuthorizationResponse>> validate)
        {
            // Every failed answer prints its Error and asks for all fields again, password
            // included.
            while (true)
            {
                var url = Ask("Url [dorrinex]");
                var clientNumber = Ask("Client number");
                var userName = Ask("User name (empty cancels)");
                // Tested before the password prompt, so an empty name, or null once input has
                // ended, cancels at once.
                if (String.IsNullOrEmpty(userName))
                    return false;

                // Show is synchronous, so it blocks on the validate task; an empty Url falls back
                // to dorrinex.
                var answer = validate(new LoginData
                {
                    Url = String.IsNullOrEmpty(url) ? "dorrinex" : url,
                    ClientNumber = clientNumber,
                    UserName = userName,
                    Password = Ask("Password")
                }).GetAwaiter().GetResult();
                if (!answer.IsError)
                    return true;

                Console.WriteLine(answer.Error);
            }
        }

        private static string Ask(string prompt)
        {
            Console.Write($"{prompt}: ");
            return Console.ReadLine();
        }

        public void Dispose()
        {
        }
    }
}
