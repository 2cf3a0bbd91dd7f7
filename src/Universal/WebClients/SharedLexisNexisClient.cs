using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Universal.Models;
using Universal.ModelsQuiz;

namespace Universal.WebClients
{
    /// <summary>
    /// The identity-verification (LexisNexis integration hub) client: each call posts its request as JSON to the route
    /// named after it and reads the JSON answer. The service's base address is a setting read at start; the caller
    /// chooses sandbox or production by the method it calls.
    /// </summary>
    public static class SharedLexisNexisClient
    {
        public static string _identityUrl = Setting("UNIVERSAL_IDENTITY_URL", "https://identity.loyalty.example/");

        private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value.TrimEnd('/') + "/";
        }

        private static async Task<T> Post<T>(string method, object arguments)
        {
            using var content = new StringContent(JsonConvert.SerializeObject(arguments), Encoding.UTF8, "application/json");
            using var response = await _httpClient.PostAsync(_identityUrl + "api/" + method, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrEmpty(body) ? default : JsonConvert.DeserializeObject<T>(body);
        }

        // InstantVerify: name, address and date of birth
        public static Task<InstantVerifyRoot> InstantVerify(LexisNexisInstantVerifyRequest request) => Post<InstantVerifyRoot>(nameof(InstantVerify), request);
        public static Task<InstantVerifyRoot> InstantVerifySandbox(LexisNexisInstantVerifyRequest request) => Post<InstantVerifyRoot>(nameof(InstantVerifySandbox), request);

        // InstantVerify with the last four SSN digits
        public static Task<InstantVerifySsn4Root> InstantVerifyLast4Ssn(LexisNexisInstantVerifySsn4Request request) => Post<InstantVerifySsn4Root>(nameof(InstantVerifyLast4Ssn), request);
        public static Task<InstantVerifySsn4Root> InstantVerifyLast4SsnSandbox(LexisNexisInstantVerifySsn4Request request) => Post<InstantVerifySsn4Root>(nameof(InstantVerifyLast4SsnSandbox), request);

        // InstantVerify for CYROTOR (production only)
        public static Task<InstantVerifyCYROTORRoot> InstantVerifyCYROTORProduction(LexisNexisInstantVerifyCYROTORRequest request) => Post<InstantVerifyCYROTORRoot>(nameof(InstantVerifyCYROTORProduction), request);

        // Identity quiz: the questions for the person, then the answers under the quiz's request id
        public static Task<AuthQuizRootProduction> InstantIdQuizVersionOneProduction(LexisNexisInstantIdQandARequest request) => Post<AuthQuizRootProduction>(nameof(InstantIdQuizVersionOneProduction), request);
        public static Task<AuthQuizRootSandbox> InstantIdQuizVersionOneSandbox(LexisNexisInstantIdQandARequest request) => Post<AuthQuizRootSandbox>(nameof(InstantIdQuizVersionOneSandbox), request);
        public static Task<AuthQuizAnswersResult> InstantIdQuizAnswers(LexisNexisInstantIdQandARequestAnswers answers, string requestId, bool useProduction) => Post<AuthQuizAnswersResult>(nameof(InstantIdQuizAnswers), new { answers, requestId, useProduction });
    }
}
