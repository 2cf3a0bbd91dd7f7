using Newtonsoft.Json;

namespace Universal.Models
{
    // The integration hub's SSN-4 workflow result: the sandbox's or production's, by the method called.
    public class InstantVerifySsn4HubResults
    {
        [JsonProperty("5dv3b3g5InstantVerifySSN4")]
        public InstantIdWorkflow _5dv3b3g5InstantVerifySSN4 { get; set; }

        [JsonProperty("6x1vt4mkInstantVerifySSN4")]
        public InstantIdWorkflow _6x1vt4mkInstantVerifySSN4 { get; set; }
    }
}
