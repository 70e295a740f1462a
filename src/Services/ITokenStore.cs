/*
 * Keeps PortalMemberTokens keyed by member guid, for reading one, listing all, storing under a
 * member and deleting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services
{
    public interface ITokenStore
    {
        Task<IEnumerable<PortalMemberToken>> AllAsync();

        Task DeleteAsync(Guid memberId);

        Task<PortalMemberToken> ReadAsync(Guid memberId);

        Task StoreAsync(Guid memberId, PortalMemberToken token);
    }
}
