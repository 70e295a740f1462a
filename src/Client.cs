/*
 * Keeps one member's portal session and gives authorized access to the services host. A sign-in
 * first uses the token held in memory. If there is none, it reads the token store under the
 * credentials' MemberId, and only then runs the authorize provider's interactive flow, which also
 * fetches or creates a client secret. Fresh and refreshed tokens are written back to the store.
 * The cached token is used in two places: REST clients send it as a bearer token, and the browser
 * hand-off puts its client secret in the login hint. BuildRestClientAsync and OpenPortalAsync sign
 * in first when no valid token is held.
 */
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Exceptions;
using TelroVo.OneClick.Connector.Model;
using TelroVo.OneClick.Connector.Services;
using TelroVo.OneClick.Connector.Services.Default;

namespace TelroVo.OneClick.Connector
{
    internal class Client : IClient
    {
        private readonly Configuration _configuration;
        private readonly ServiceCollection _services;
        private readonly Credentials _credentials;
        private ILogger _logger;

        /// <summary>
        /// Null until SignInAsync runs. A refresh updates this object in place, and a failed
        /// refresh replaces it.
        /// </summary>
        private PortalMemberToken _currentMemberToken;

        public Client(Configuration configuration, ServiceCollection services, Credentials credentials)
        {
            _services = services;
            _configuration = configuration;
            _credentials = credentials;

            _logger = _services.LoggerFactory.CreateLogger<Client>();
            _logger.LogInformation($"Creating new Client for {credentials.Url}.{configuration.Domain}.");
        }

        public PortalUser User => _currentMemberToken;

        /// <summary>
        /// Returns whether a valid token is held at the end. An expired stored token is refreshed,
        /// and a cancelled interactive sign-in propagates as PortalException.
        /// </summary>
        public async Task<bool> SignInAsync()
        {
            if (_currentMemberToken == null)
            {
                PortalMemberToken readMemberToken = await _services.TokenStore.ReadAsync(_credentials.MemberId);
                if (readMemberToken == null)
                {
                    readMemberToken = await InternalSignInAsync();
                }

                _currentMemberToken = readMemberToken;
            }

            // Runs for cached and freshly loaded tokens alike, because a stored token may already
            // be expired.
            if (!_currentMemberToken.IsValid())
            {
                await InternalRefreshAsync();
            }

            return _currentMemberToken.IsValid();
        }

        /// <summary>
        /// A revocation error is thrown as PortalException, so true only means that nothing threw.
        /// </summary>
        public async Task<bool> SignOutAsync()
        {
            IAuthorizeProvider authorizeProvider = BuildProvider(_configuration, _services);
            await authorizeProvider.SignOutAsync(_currentMemberToken);

            return true;
        }

        /// <summary>
        /// Each call returns a new HttpClient that the caller owns.
        /// </summary>
        public async Task<HttpClient> BuildRestClientAsync()
        {
            if (_currentMemberToken == null || !_currentMemberToken.IsValid())
                await SignInAsync();

            return BuildHttpClient(_currentMemberToken, _configuration);
        }

        public async Task OpenPortalAsync(string path = "")
        {
            if (_currentMemberToken == null || !_currentMemberToken.IsValid())
                await SignInAsync();

            // Sixteen random bytes give a 32-digit hex nonce: BitConverter.ToString produces 47
            // characters of dash-joined pairs, and removing the dashes leaves 32.
            var nonceBytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonceBytes);
            }
            var url = _configuration.SsoUrl();
            // The path goes through the state parameter as URL-encoded Base64 of its UTF-8 bytes; an
            // empty path gives an empty state.
            var state = WebUtility.UrlEncode(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(path)));
            var nonce = BitConverter.ToString(nonceBytes).Replace("-", string.Empty);
            // URL-encoded JSON that puts the member's client secret under un and the configured
            // client name under pw.
            var loginHint = WebUtility.UrlEncode(
                JsonConvert.SerializeObject(new Dictionary<string, string>()
                {
                    { "un", $"Secret:{_currentMemberToken.ClientSecret.Value}" },
                    { "pw", _configuration.ClientName }
                }));

            ProcessHelper.OpenBrowser(
                $"{url}?client_id=<portal-client-id>&redirect_uri=https://{_credentials.Url}.{_configuration.Domain}/html/&response_type=id_token%20token&scope=openid%20oneclick&state={state}&nonce={nonce}&login_hint={loginHint}");
        }

        /// <summary>
        /// The client secret is attached before the token is stored, so a stored token carries it.
        /// </summary>
        private async Task<PortalMemberToken> InternalSignInAsync()
        {
            IAuthorizeProvider authorizeProvider = BuildProvider(_configuration, _services);
            var token = await authorizeProvider.SignInAsync(_credentials);

            token.ClientSecret = await GetClientSecretAsync(token, _configuration);

            await _services.TokenStore.StoreAsync(_credentials.MemberId, token);

            return token;
        }

        /// <summary>
        /// A PortalException from the token endpoint deletes the stored token and falls back to a
        /// full sign-in. Other exceptions, such as network failures, propagate.
        /// </summary>
        private async Task InternalRefreshAsync()
        {
            IAuthorizeProvider authorizeProvider = BuildProvider(_configuration, _services);

            try
            {
                await authorizeProvider.RefreshTokenAsync(_currentMemberToken);

                await _services.TokenStore.StoreAsync(_credentials.MemberId, _currentMemberToken);
            }
            catch (PortalException ex)
            {
                _logger.LogInformation($"Error fetching Token from RefreshToken ({ex.Message}).");
                await _services.TokenStore.DeleteAsync(_credentials.MemberId);
                _currentMemberToken = await InternalSignInAsync();
            }
        }

        /// <summary>
        /// GetStringAsync throws HttpRequestException on a non-success status, so a missing
        /// alternate credential leads to generating a new one and posting it.
        /// </summary>
        private async Task<Secret> GetClientSecretAsync(PortalMemberToken memberToken, Configuration configuration)
        {
            using (HttpClient client = BuildHttpClient(memberToken, configuration))
            {
                try
                {
                    //Receiving from server perspective.
                    var result = await client.GetStringAsync(
                                 $"oneclick/api/network/members/{memberToken.Id}/alternatecredentials/{configuration.ClientName}");
                    var secret = JsonConvert.DeserializeObject<string>(result);

                    return new Secret() { Value = secret, ExpiresOn = DateTime.MaxValue };
                }
                catch (HttpRequestException)
                {
                    //Generate and send to server.
                    string generatedSecret = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid().ToString()));
                    // GUID text is 36 ASCII bytes, which Base64 turns into a 48-character secret.
                    // DateTime.MaxValue marks it as not expiring.
                    var data = new Secret() { Value = generatedSecret, ExpiresOn = DateTime.MaxValue };
                    string serializedObject = JsonConvert.SerializeObject(data);

                    // A rejected POST throws, so only a secret the server holds is returned.
                    (await client.PostAsync(
                        $"oneclick/api/network/members/{memberToken.Id}/alternatecredentials/{configuration.ClientName}",
                        new StringContent(serializedObject, System.Text.Encoding.ASCII, "application/json"))).EnsureSuccessStatusCode();

                    return data;
                }
            }
        }

        private IAuthorizeProvider BuildProvider(Configuration configuration, ServiceCollection services)
        {
            return new OAuth2AuthorizeProvider(configuration, services);
        }

        /// <summary>
        /// BaseUrl ends with a slash, so relative paths such as oneclick/api/... resolve beneath
        /// servicehosts/ instead of replacing its last segment. The access token is sent as a
        /// Bearer header.
        /// </summary>
        private HttpClient BuildHttpClient(PortalMemberToken memberToken, Configuration configuration)
        {
            var httpClient = new HttpClient
            {
                BaseAddress = new Uri(configuration.BaseUrl())
            };

            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.SetBearerToken(memberToken.AccessToken);

            return httpClient;
        }
    }
}
