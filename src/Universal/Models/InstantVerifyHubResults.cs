using Newtonsoft.Json;

namespace Universal.Models
{
    // The integration hub's InstantVerify workflow result: the sandbox's or production's, by the method called.
    public class InstantVerifyHubResults
    {
        [JsonProperty("5dv3b3g5InstantVerify")]
        public InstantVerifyWorkflow _5dv3b3g5InstantVerify { get; set; }

        [JsonProperty("6x1vt4mkInstantVerify")]
        public InstantVerifyWorkflow _6x1vt4mkInstantVerify { get; set; }
    }
}
