/*
 * Contract that turns credentials into a PortalMemberToken; refreshing and signing out take that
 * token and return nothing.
 */
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services
{
    public interface IAuthorizeProvider
    {
        Task<PortalMemberToken> SignInAsync(Credentials credentials);

        Task RefreshTokenAsync(PortalMemberToken memberToken);

        Task SignOutAsync(PortalMemberToken memberToken);
    }
}
