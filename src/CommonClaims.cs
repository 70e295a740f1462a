/*
 * Claim type identifiers that are matched against user-info claims to read the member's id, type
 * and name.
 */
namespace TelroVo.OneClick.Connector
{
    internal class CommonClaims
    {
        public const string MemberGuid = "http://claims.dorrinex.de/memberguid";
        public const string OrganizationGuid = "http://claims.dorrinex.de/organizationguid";
        public const string MemberType = "http://claims.dorrinex.de/membertype";
        public const string MemberName = "http://claims.dorrinex.de/membername";
    }
}
