/*
 * Input from the login view. Url, ClientNumber and UserName are joined with backslashes into the
 * token request's user name.
 */
namespace TelroVo.OneClick.Connector.Model
{
    public class LoginData
    {
        public string Url { get; set; }

        public string ClientNumber { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
