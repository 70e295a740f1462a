/*
 * Derives every service address from Configuration.Domain. The authority sits under
 * servicehosts/authority on the services host, with the token, user-info and revocation endpoints
 * below its connect segment.
 */
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector
{
    internal static class ConfigurationExtensions
    {
        public static string ServiceUrl(this Configuration configuration) =>
            $"https://services.{configuration.Domain}/servicehosts/authority";

        public static string TokenEndpoint(this Configuration configuration) =>
            $"{configuration.ServiceUrl()}/connect/token";

        public static string UserInfoEndpoint(this Configuration configuration) =>
            $"{configuration.ServiceUrl()}/connect/userinfo";

        public static string RevocationEndpoint(this Configuration configuration) =>
            $"{configuration.ServiceUrl()}/connect/revocation";

        /// <summary>
        /// Keeps the trailing slash so that HttpClient relative paths resolve beneath it.
        /// </summary>
        public static string BaseUrl(this Configuration configuration) =>
           $"https://services.{configuration.Domain}/servicehosts/";

        public static string SsoUrl(this Configuration configuration) =>
            $"https://services.{configuration.Domain}/servicehosts/authority/connect/authorize";
    }
}
