/*
 * A client secret. Value is written to and read from JSON under the key Secret, as in the
 * alternate-credentials POST.
 */
using Newtonsoft.Json;
using System;

namespace TelroVo.OneClick.Connector.Model
{
    public class Secret {
        [JsonProperty(PropertyName = "Secret")]
        public string Value { get; set; }
        public DateTime ExpiresOn { get; set; }
    }
}
