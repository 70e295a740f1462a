/*
 * Integration tests that sign a member in against the Local environment through a scripted dialog
 * and a TransientTokenStore, then check the stored token, the dialog's record and what the portal
 * returns. Each instance builds its own factory bound to its own dialog and store, so only the
 * portal's state carries over between tests. SignedInAda queues Ada's correct login and asserts
 * success; the dialog consumes logins in queue order, so a test queues failing logins first to
 * exercise retries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using TelroVo.OneClick.Connector.Exceptions;
using TelroVo.OneClick.Connector.Model;
using TelroVo.OneClick.Connector.Services;
using TelroVo.OneClick.Connector.Services.Default;
using Xunit;

namespace TelroVo.OneClick.Connector.Tests
{
    /// <summary>
    /// Runs against the stand-in portal that stubs/with-portal starts; the members and logins are
    /// those of stubs/Portal/appsettings.json.
    /// </summary>
    public class PortalTests
    {
        private static readonly Guid Ada = Guid.Parse("ed7b3c3a-bd20-48e9-b2bd-a1ec7f1df1ee");

        private static LoginData Login(string userName, string password) =>
            new LoginData { Url = "dorrinex", ClientNumber = "1001", UserName = userName, Password = password };

        private readonly TransientTokenStore _store = new TransientTokenStore();
        private readonly ListDialog _dialog = new ListDialog();
        private readonly ClientFactory _factory;

        public PortalTests()
        {
            _factory = ClientFactory.Prepare(Environments.Local)
                .Set(services => { services.Add(_dialog); services.Add(_store); })
                .Build();
        }

        private async Task<IClient> SignedInAda()
        {
            _dialog.Logins.Enqueue(Login("ada", "ada-secret-1"));
            var client = _factory.CreateClient(new Credentials { MemberId = Ada });
            Assert.True(await client.SignInAsync());
            return client;
        }

        [Fact]
        public async Task InteractiveSignInRetriesAfterAWrongPassword()
        {
            // Queued before SignedInAda adds the correct login, so the first validate fails and
            // the second succeeds.
            _dialog.Logins.Enqueue(Login("ada", "wrong"));
            var client = await SignedInAda();

            Assert.Contains("invalid_grant", Assert.Single(_dialog.Errors));
            Assert.Equal(Ada, client.User.Id);
            Assert.Equal("Ada Lindqvist", client.User.Name);
            Assert.Equal("Employee", client.User.Type);
            var token = await _store.ReadAsync(Ada);
            // Sign-in is expected to leave a client secret in the stored token, which the portal
            // must return, as a JSON string, as Ada's OnPremise credential.
            Assert.False(String.IsNullOrEmpty(token.ClientSecret.Value));
            using (var rest = await client.BuildRestClientAsync())
            {
                var held = await rest.GetStringAsync($"oneclick/api/network/members/{Ada}/alternatecredentials/OnPremise");
                Assert.Equal(token.ClientSecret.Value, JsonConvert.DeserializeObject<string>(held));
            }
        }

        [Fact]
        public async Task AnotherMembersLoginIsRefusedUntilCancelled()
        {
            // Validate answers this login with the id mismatch error; the queue is then empty, so
            // the dialog cancels and SignInAsync throws.
            _dialog.Logins.Enqueue(Login("ben", "ben-secret-2"));
            var client = _factory.CreateClient(new Credentials { MemberId = Ada });

            var ex = await Assert.ThrowsAsync<PortalException>(() => client.SignInAsync());
            Assert.Equal("Authorization process was cancelled.", ex.Message);
            Assert.Equal(new[] { "UserId is not matching credentials id." }, _dialog.Errors);
        }

        [Fact]
        public async Task SecondClientSignsInFromTheStore()
        {
            await SignedInAda();

            var second = _factory.CreateClient(new Credentials { MemberId = Ada });
            // The second client is expected to sign in from the shared store without creating a
            // login view, so Shown stays at one.
            Assert.True(await second.SignInAsync());
            Assert.Equal(1, _dialog.Shown);
            Assert.Equal(Ada, second.User.Id);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedUntilSignOutRevokesIt()
        {
            var client = await SignedInAda();
            var token = await _store.ReadAsync(Ada);
            var firstAccessToken = token.AccessToken;

            // Backdating the token read from the store must make the next SignInAsync refresh it
            // without a dialog, yielding a new, valid access token.
            token.ExpiresOn = DateTime.UtcNow.AddMinutes(-1);
            Assert.True(await client.SignInAsync());
            var refreshed = await _store.ReadAsync(Ada);
            Assert.NotEqual(firstAccessToken, refreshed.AccessToken);
            Assert.True(refreshed.IsValid());

            // Sign-out is expected to revoke the refresh token, so after backdating again the
            // client can only sign in through the dialog, which is shown a second time and stores
            // a different token object.
            Assert.True(await client.SignOutAsync());
            token.ExpiresOn = DateTime.UtcNow.AddMinutes(-1);
            _dialog.Logins.Enqueue(Login("ada", "ada-secret-1"));
            Assert.True(await client.SignInAsync());
            Assert.Equal(2, _dialog.Shown);
            Assert.NotSame(token, await _store.ReadAsync(Ada));
        }

        [Fact]
        public async Task NewSignInReadsTheMembersExistingSecret()
        {
            await SignedInAda();
            var secret = (await _store.ReadAsync(Ada)).ClientSecret.Value;

            // A second instance has its own store and dialog, so it signs in interactively; the
            // portal still holds the secret from the first sign-in, and the new token must carry
            // that same value.
            var other = new PortalTests();
            await other.SignedInAda();
            Assert.Equal(secret, (await other._store.ReadAsync(Ada)).ClientSecret.Value);
        }

        [Fact]
        public async Task OpenPortalHandsTheBrowserOneSignedInUrl()
        {
            var client = await SignedInAda();
            var log = Path.GetTempFileName();
            // The url handed to the browser is expected to appear as one line in the file named by
            // XDG_OPEN_LOG.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);

            await client.OpenPortalAsync("some/path");

            // Polls up to 50 times at 100 ms, about five seconds, since the file may still be
            // empty when OpenPortalAsync returns.
            for (int i = 0; i < 50 && new FileInfo(log).Length == 0; i++)
                await Task.Delay(100);
            var url = new Uri(Assert.Single(File.ReadAllLines(log)));
            var query = HttpUtility.ParseQueryString(url.Query);
            var hint = JsonConvert.DeserializeObject<Dictionary<string, string>>(query["login_hint"]);
            Assert.Equal("https://services.local.example/servicehosts/authority/connect/authorize", url.GetLeftPart(UriPartial.Path));
            Assert.Equal("https://dorrinex.local.example/html/", query["redirect_uri"]);
            // State is the requested path Base64-encoded from ASCII: 'some/path' gives
            // 'c29tZS9wYXRo'.
            Assert.Equal(Convert.ToBase64String(Encoding.ASCII.GetBytes("some/path")), query["state"]);
            Assert.Matches("^[0-9A-F]{32}$", query["nonce"]);
            // login_hint is a JSON object: un holds the stored client secret behind 'Secret:', pw
            // names the OnPremise client.
            Assert.Equal($"Secret:{(await _store.ReadAsync(Ada)).ClientSecret.Value}", hint["un"]);
            Assert.Equal("OnPremise", hint["pw"]);
        }
    }

    /// <summary>
    /// A login dialog that hands in queued logins as a user would type them and cancels when none
    /// is left.
    /// </summary>
    internal class ListDialog : IDialogService, ILoginView
    {
        public Queue<LoginData> Logins { get; } = new Queue<LoginData>();

        public List<string> Errors { get; } = new List<string>();

        public int Shown { get; private set; }

        public ILoginView CreateLoginView()
        {
            Shown++;
            return this;
        }

        /// <summary>
        /// Task.Run runs validate without the caller's synchronization context, so waiting on
        /// Result cannot block its continuations; an empty queue, at the start or after every
        /// queued login failed, returns false as a cancel.
        /// </summary>
        public bool Show(Func<LoginData, Task<AuthorizationResponse>> validate)
        {
            while (Logins.Count > 0)
            {
                var login = Logins.Dequeue();
                var answer = Task.Run(() => validate(login)).Result;
                if (!answer.IsError)
                    return true;
                Errors.Add(answer.Error);
            }

            return false;
        }

        public void Dispose()
        {
        }
    }
}
