using Newtonsoft.Json;

namespace Universal.Models
{
    // The integration hub's CYROTOR workflow result.
    public class InstantVerifyCYROTORHubResults
    {
        [JsonProperty("a0v1amvr_CYROTOR")]
        public InstantIdWorkflow _a0v1amvr_CYROTOR { get; set; }
    }
}
