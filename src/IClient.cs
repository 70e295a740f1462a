/*
 * Public surface of one member's session: sign-in and sign-out, an authorized HttpClient, and
 * opening the portal in a browser.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TelroVo.OneClick.Connector.Model;

namespace TelroVo.OneClick.Connector
{
    public interface IClient
    {
        PortalUser User { get; }

        Task<bool> SignInAsync();

        Task<bool> SignOutAsync();

        Task<HttpClient> BuildRestClientAsync();

        Task OpenPortalAsync(string path = "");
    }
}
