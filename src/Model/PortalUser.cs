/*
 * The member identity exposed by IClient.User. PortalMemberToken extends it with tokens.
 */
using System;

namespace TelroVo.OneClick.Connector.Model
{
    public class PortalUser
    {
        public Guid Id { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }
    }
}
