/*
 * Result that the login view's callback receives; a null or empty Error means success.
 */
using System;

namespace TelroVo.OneClick.Connector.Model
{
    public class AuthorizationResponse
    {
        public bool IsError => !String.IsNullOrEmpty(Error);

        public string Error { get; internal set; }
    }
}
