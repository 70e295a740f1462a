/*
 * Signals sign-in, refresh and revocation failures. Client takes it as the cue to sign in again
 * after a failed refresh.
 */
using System;

namespace TelroVo.OneClick.Connector.Exceptions
{
    public class PortalException : ApplicationException
    {
        public PortalException(string message) : base(message)
        {
        }
    }
}
