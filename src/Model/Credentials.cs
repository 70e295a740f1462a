/*
 * MemberId keys stored tokens and must equal the signed-in member's id.
 */
using System;

namespace TelroVo.OneClick.Connector.Model
{
    public class Credentials
    {
        public Credentials() { Url = "dorrinex"; }

        public string Url { get; set; }

        public Guid MemberId { get; set; }
    }
}
