/*
 * Holds per-environment settings: the Domain that all endpoint addresses derive from, the OAuth
 * client id and secret, the requested scopes, and the client name used for alternate credentials.
 * The four presets differ only in Domain.
 */
using System.Collections.Generic;

namespace TelroVo.OneClick.Connector.Model
{
    public class Configuration
    {
        /// <summary>
        /// ClientName gets its default here, so every preset and any hand-built instance start with
        /// the same name.
        /// </summary>
        public Configuration()
        {
            ClientName = "OnPremise";
        }

        public string Domain { get; set; }

        public string ClientName { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public List<string> Scopes { get; set; }


        private static Configuration Default(string domain) =>
            new Configuration()
            {
                Domain = domain,
                ClientId = "<client-id>",
                ClientSecret = "<client-secret>",
                Scopes = new List<string>() { "oneclick", "offline_access" }
            };

        public static Configuration ForDeveloper() => Default("local.example");

        public static Configuration ForTest() => Default("qa.example");

        public static Configuration ForStaging() => Default("preprod.example");

        public static Configuration ForLive() => Default("production.example");
    }
}
