/*
 * Talks OAuth2 to the authority on behalf of Client. Interactive sign-in drives the login view:
 * its callback exchanges the entered user name and password for tokens through the password grant,
 * reads the user-info claims, and builds a PortalMemberToken. Refresh and revocation use the
 * token's refresh token. Each operation opens its own HttpClient against endpoints from the
 * Configuration extensions, and error responses become PortalException. RefreshTokenAsync updates
 * the token object it is given in place, and Client relies on that for its cached token.
 */
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Exceptions;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services.Default
{
    internal class OAuth2AuthorizeProvider : IAuthorizeProvider
    {
        private Configuration _configuration;
        private ServiceCollection _services;

        private ILogger _logger;

        public OAuth2AuthorizeProvider(Configuration configuration, ServiceCollection services)
        {
            _configuration = configuration;
            _services = services;
            _logger = _services.LoggerFactory.CreateLogger<OAuth2AuthorizeProvider>();
        }

        /// <summary>
        /// Every run of the callback overwrites the captured token. When Show returns true, the
        /// result is the token from the last validation, which is null if that validation failed. A
        /// false result throws PortalException after the view is disposed.
        /// </summary>
        public Task<PortalMemberToken> SignInAsync(Credentials credentials)
        {
            PortalMemberToken token = null;

            using (ILoginView loginView = _services.DialogService.CreateLoginView())
            {
                _logger.LogInformation("Showing LoginDialog to fetch credentials from user.");

                if (loginView.Show(async loginData =>
                   {
                       var validationResult =
                           await ValidateAsync(loginData, credentials);
                       token = validationResult.Item2;

                       return validationResult.Item1;
                   }))
                {
                    return Task.FromResult(token);
                }
            }

            _logger.LogInformation("Authorization process was cancelled.");
            throw new PortalException("Authorization process was cancelled.");
        }

        /// <summary>
        /// Replaces the tokens and times of the given token in place; Id, Name, Type and
        /// ClientSecret stay as they are. ExpiresIn counts seconds, so 3600 sets ExpiresOn to one
        /// hour after now in UTC. An error response throws PortalException with its Error text.
        /// </summary>
        public async Task RefreshTokenAsync(PortalMemberToken memberToken)
        {
            using (var client = new HttpClient())
            {
                var request = BuildRefreshTokenRequest(_configuration, memberToken.RefreshToken);
                var response = await client.RequestRefreshTokenAsync(request);
                if (response.IsError)
                {
                    throw new PortalException(response.Error);
                }

                memberToken.CreatedOn = DateTime.UtcNow;
                memberToken.RefreshToken = response.RefreshToken;
                memberToken.AccessToken = response.AccessToken;
                memberToken.ExpiresOn = DateTime.UtcNow.AddSeconds(response.ExpiresIn);
            }
        }

        /// <summary>
        /// Revokes the refresh token at the revocation endpoint; an error response throws
        /// PortalException.
        /// </summary>
        public async Task SignOutAsync(PortalMemberToken memberToken)
        {
            using (var client = new HttpClient())
            {
                var request = BuildTokenRevocationRequest(_configuration, memberToken.RefreshToken);
                var response = await client.RevokeTokenAsync(request);
                if (response.IsError)
                {
                    throw new PortalException(response.Error);
                }
            }
        }

        /// <summary>
        /// Never throws. Any exception, including the PortalExceptions raised inside, becomes an
        /// AuthorizationResponse with the message as Error and a null token.
        /// </summary>
        private async Task<Tuple<AuthorizationResponse, PortalMemberToken>> ValidateAsync(
            LoginData loginData, Credentials credentials)
        {
            try
            {
                var userName =
                    $"{loginData.Url}\\{loginData.ClientNumber}\\{loginData.UserName}".Replace("\\\\", "\\");
                var password = loginData.Password;

                using (HttpClient client = new HttpClient())
                {
                    PasswordTokenRequest request = BuildPasswordTokenRequest(_configuration, userName, password);

                    _logger.LogInformation($"Request starting for {request.UserName}.");

                    TokenResponse response = await client.RequestPasswordTokenAsync(request);
                    if (response.IsError)
                    {
                        throw new PortalException($"Request error for {request.UserName} with info: {response.Error}:{response.ErrorDescription}.");
                    }

                    _logger.LogInformation($"Request starting UserInfo from Server for {request.UserName}.");

                    UserInfoResponse userInfo =
                        await client.GetUserInfoAsync(BuildUserInfoRequest(_configuration, response));
                    // Throws if a claim is missing or the member id is not a GUID; the catch below
                    // turns that into an error result.
                    PortalMemberToken memberToken = response.ToPortalMemberToken(userInfo, credentials.MemberId);

                    // Rejects a login as any member other than the one the credentials name.
                    if (memberToken.Id != credentials.MemberId)
                    {
                        throw new PortalException("UserId is not matching credentials id.");
                    }

                    return new Tuple<AuthorizationResponse, PortalMemberToken>(new AuthorizationResponse(), memberToken);
                }
            }
            catch (Exception ex)
            {
                return new Tuple<AuthorizationResponse, PortalMemberToken>(new AuthorizationResponse { Error = ex.Message },
                    null);
            }
        }

        /// <summary>
        /// Scopes are joined with spaces, so the preset list gives "oneclick offline_access".
        /// offline_access is the standard OpenID Connect scope that asks for a refresh token.
        /// </summary>
        private PasswordTokenRequest BuildPasswordTokenRequest(Configuration configuration, string userName,
            string password)
        {
            var request = new PasswordTokenRequest();
            request.Address = configuration.TokenEndpoint();
            request.GrantType = "password";
            request.Scope = string.Join(" ", configuration.Scopes);
            request.ClientId = configuration.ClientId;
            request.ClientSecret = configuration.ClientSecret;
            request.UserName = userName;
            request.Password = password;

            return request;
        }

        private RefreshTokenRequest BuildRefreshTokenRequest(Configuration configuration, string refreshToken)
        {
            var request = new RefreshTokenRequest();
            request.Address = configuration.TokenEndpoint();
            request.GrantType = "password";
            request.Scope = string.Join(" ", configuration.Scopes);
            request.ClientId = configuration.ClientId;
            request.ClientSecret = configuration.ClientSecret;
            request.RefreshToken = refreshToken;

            return request;
        }

        /// <summary>
        /// The hint tells the revocation endpoint to treat Token as a refresh token.
        /// </summary>
        private TokenRevocationRequest BuildTokenRevocationRequest(Configuration configuration, string refreshToken)
        {
            var request = new TokenRevocationRequest()
            {
                TokenTypeHint = "refresh_token"
            };
            request.Address = configuration.RevocationEndpoint();
            request.ClientId = configuration.ClientId;
            request.ClientSecret = configuration.ClientSecret;
            request.Token = refreshToken;

            return request;
        }

        /// <summary>
        /// User info is requested with the access token just issued. The response's claims carry
        /// the member's id, type and name.
        /// </summary>
        private UserInfoRequest BuildUserInfoRequest(Configuration configuration, TokenResponse tokenResponse) =>
            new UserInfoRequest
            {
                Address = configuration.UserInfoEndpoint(),
                Token = tokenResponse.AccessToken
            };
    }
}
