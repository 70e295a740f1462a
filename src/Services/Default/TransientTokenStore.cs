/*
 * Keeps tokens in a dictionary keyed by member id for the life of the instance, so nothing
 * outlives it. Store replaces any token under the same id, Read returns null for a missing id,
 * Delete ignores one, and All returns a list copied at call time. Tokens are held by reference, so
 * an in-place refresh also changes the stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services.Default
{
    public class TransientTokenStore : ITokenStore
    {
        private Dictionary<Guid, PortalMemberToken> _tokenStorage;

        public TransientTokenStore()
        {
            _tokenStorage = new Dictionary<Guid, PortalMemberToken>();
        }

        public Task<IEnumerable<PortalMemberToken>> AllAsync()
        {
            return Task.FromResult((IEnumerable<PortalMemberToken>) _tokenStorage.Select(x => x.Value).ToList());
        }

        public Task DeleteAsync(Guid memberId)
        {
            if (_tokenStorage.ContainsKey(memberId))
                _tokenStorage.Remove(memberId);

            return Task.CompletedTask;
        }

        public Task<PortalMemberToken> ReadAsync(Guid memberId)
        {
            PortalMemberToken token = null;

            if (_tokenStorage.ContainsKey(memberId))
                token = _tokenStorage[memberId];

            return Task.FromResult(token);
        }

        public Task StoreAsync(Guid memberId, PortalMemberToken token)
        {
            _tokenStorage[memberId] = token;

            return Task.CompletedTask;
        }
    }
}
