/*
 * Has no login view, so interactive sign-in fails with PortalException until a caller registers
 * its own IDialogService.
 */
using TelroVo.OneClick.Connector.Exceptions;

namespace TelroVo.OneClick.Connector.Services.Default
{
    internal class DefaultDialogService : IDialogService
    {
        public ILoginView CreateLoginView()
        {
            throw new PortalException("no login view available!");
        }
    }
}
