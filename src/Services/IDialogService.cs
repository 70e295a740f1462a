/*
 * Factory for the ILoginView that collects a user's login.
 */
namespace TelroVo.OneClick.Connector.Services
{
    public interface IDialogService
    {
        ILoginView CreateLoginView();
    }
}
