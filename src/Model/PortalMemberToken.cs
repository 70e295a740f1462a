/*
 * A signed-in member together with the tokens and client secret that Client caches and stores.
 */
using System;

namespace TelroVo.OneClick.Connector.Model
{
    public class PortalMemberToken : PortalUser
    {
        public DateTime CreatedOn { get; set; }

        public DateTime ExpiresOn { get; set; }

        public string IdentityToken { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public Secret ClientSecret { get; set; }

        /// <summary>
        /// ExpiresOn is set from UtcNow. An unset ExpiresOn (DateTime.MinValue) never passes this
        /// check.
        /// </summary>
        public bool IsValid() =>
            !String.IsNullOrEmpty(AccessToken) && DateTime.UtcNow < ExpiresOn;
    }
}
