/*
 * Turns token results into a PortalMemberToken, taking the id and type from claims whose types are
 * listed in CommonClaims. The first overload combines a password-grant TokenResponse with a
 * user-info response and also reads the name from a claim. The second reads an OidcClient
 * LoginResult, taking the name from its identity and the times from the result.
 */
using IdentityModel.Client;
using IdentityModel.OidcClient;
using System;
using System.Linq;
using System.Security.Claims;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector.Services.Default
{
    internal static class TokenResponseExtensions
    {
        /// <summary>
        /// A missing claim makes FirstOrDefault return null, so .Value throws
        /// NullReferenceException, and Guid.Parse throws FormatException for a non-GUID id.
        /// ExpiresIn counts seconds from now, so 3600 gives one hour.
        /// </summary>
        public static PortalMemberToken ToPortalMemberToken(this TokenResponse source, UserInfoResponse userInfo, Guid memberId)
        {
            var memberGuid = userInfo.Claims.FirstOrDefault(x => x.Type == CommonClaims.MemberGuid).Value;
            var memberType = userInfo.Claims.FirstOrDefault(x => x.Type == CommonClaims.MemberType).Value;
            var memberName = userInfo.Claims.FirstOrDefault(x => x.Type == CommonClaims.MemberName).Value;

            return new PortalMemberToken()
            {
                Id = Guid.Parse(memberGuid),
                Name = memberName,
                Type = memberType,
                AccessToken = source.AccessToken,
                RefreshToken = source.RefreshToken,
                IdentityToken = source.IdentityToken,
                CreatedOn = DateTime.UtcNow,
                ExpiresOn = DateTime.UtcNow.AddSeconds(source.ExpiresIn)
            };
        }

        public static PortalMemberToken ToPortalMemberToken(this LoginResult source, Guid memberId)
        {
            var memberGuid = source.User.Claims.FirstOrDefault(x => x.Type == CommonClaims.MemberGuid).Value;
            var memberType = source.User.Claims.FirstOrDefault(x => x.Type == CommonClaims.MemberType).Value;
            var memberName = source.User.Identity.Name;

            return new PortalMemberToken()
            {
                Id = Guid.Parse(memberGuid),
                Name = memberName,
                Type = memberType,
                IdentityToken = source.IdentityToken,
                AccessToken = source.AccessToken,
                RefreshToken = source.RefreshToken,
                CreatedOn = source.AuthenticationTime,
                ExpiresOn = source.AccessTokenExpiration
            };
        }
    }
}
