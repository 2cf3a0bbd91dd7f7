// Stand-in for the identity-verification service (LexisNexis integration hub) that SharedLexisNexisClient calls, decided from seed.json's "identity" people.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Universal.StandInServer;

/// <summary>
/// The identity routes: POST api/{method} for each SharedLexisNexisClient method (UNIVERSAL_IDENTITY_URL points at
/// <see cref="BaseUrl"/>). A request names a seeded person when first and last name, street, city, state and zip all
/// match; verification passes when that person's date of birth is the one given and they are 21 or older today (and,
/// for SSN-4, the last four digits match). The quiz asks the person's questions under a new request_id and passes
/// only when every question gets its right answer.
/// </summary>
public sealed partial class Server
{
    sealed record PendingQuiz(JObject Person, bool Production);

    readonly Dictionary<string, PendingQuiz> _quizzes = new();
    int _lastQuizRequest;

    void MapIdentityRoutes()
    {
        Api("InstantVerify", b => Verification(b, "6x1vt4mkInstantVerify", "InstantVerify", ssn4: false));
        Api("InstantVerifySandbox", b => Verification(b, "5dv3b3g5InstantVerify", "InstantVerify", ssn4: false));
        Api("InstantVerifyLast4Ssn", b => Verification(b, "6x1vt4mkInstantVerifySSN4", "InstantID", ssn4: true));
        Api("InstantVerifyLast4SsnSandbox", b => Verification(b, "5dv3b3g5InstantVerifySSN4", "InstantID", ssn4: true));
        Api("InstantVerifyCYROTORProduction", b => Verification(b, "a0v1amvr_CYROTOR", "InstantID", ssn4: false));
        Api("InstantIdQuizVersionOneProduction", b => Quiz(b, "6x1vt4mkauthquiz", production: true));
        Api("InstantIdQuizVersionOneSandbox", b => Quiz(b, "5dv3b3g5Authquiz", production: false));
        Api("InstantIdQuizAnswers", QuizAnswers);
    }

    // Status.LexID is the person's ("0" when nobody is found); Products[0] is the discovery, Products[1] the checks.
    JObject Verification(JObject b, string workflow, string node, bool ssn4)
    {
        var person = Person(b);
        DateTime? given = GivenBirthDate(b), born = person == null ? null : Date(person, "dob");
        bool found = person != null;
        var items = new List<(string Name, bool Passed)>
        {
            ("Age_Verification", born is { } birth && birth.AddYears(21) <= DateTime.Today),
            ("IdentityOccupancyVerified", found),
            ("DOBFullVerified", found && given != null && given == born),
            ("DOBMonthYearVerified", found && given?.Year == born?.Year && given?.Month == born?.Month),
            ("DOBYearVerified", found && given?.Year == born?.Year),
            ("LexIDDeathMatch", found),
        };
        if (ssn4) items.Add(("Ssn4FullNameMatch", found && S(b, "national_id_type") == "US_SSN4" && S(b, "national_id_number").Trim() == S(person, "ssn4")));
        var raw = new JObject
        {
            ["Status"] = new JObject { ["LexID"] = found ? S(person, "lex_id") : "0" },
            ["Products"] = new JArray
            {
                new JObject { ["ProductType"] = "Discovery", ["ProductStatus"] = PassOrFail(found), ["Items"] = new JArray() },
                new JObject
                {
                    ["ProductType"] = node,
                    ["ProductStatus"] = PassOrFail(items.All(i => i.Passed)),
                    ["Items"] = new JArray(items.Select(i => new JObject { ["ItemName"] = i.Name, ["ItemStatus"] = PassOrFail(i.Passed) })),
                },
            },
        };
        return HubResults(workflow, node, raw);
    }

    // A "Velocity" product, then an "IIDQA" product with the person's questions (no questions when the person is not
    // found, birth date included).
    JObject Quiz(JObject b, string workflow, bool production)
    {
        var person = Person(b) is { } p && GivenBirthDate(b) is { } given && given == Date(p, "dob") ? p : null;
        string requestId = "IQ" + (++_lastQuizRequest).ToString("D6", CultureInfo.InvariantCulture);
        var questionSet = new JObject { ["QuestionSetId"] = "", ["Questions"] = new JArray() };
        if (person != null && person["quiz"] is JObject quiz)
        {
            _quizzes[requestId] = new PendingQuiz(person, production);
            questionSet["QuestionSetId"] = S(quiz, "QuestionSetId");
            questionSet["Questions"] = new JArray(quiz["Questions"].Select(q => new JObject
            {
                ["QuestionId"] = S(q, "QuestionId"),
                ["Text"] = new JObject { ["Statement"] = S(q, "Statement") },
                ["Choices"] = new JArray(q["Choices"].Select(c => new JObject { ["ChoiceId"] = S(c, "ChoiceId"), ["Text"] = new JObject { ["Statement"] = S(c, "Statement") } })),
            }));
        }
        var raw = new JObject
        {
            ["Products"] = new JArray
            {
                new JObject { ["ProductType"] = "Velocity", ["ProductStatus"] = "pass" },
                new JObject { ["ProductType"] = "IIDQA", ["ProductStatus"] = PassOrFail(_quizzes.ContainsKey(requestId)), ["QuestionSet"] = questionSet },
            },
        };
        var root = HubResults(workflow, "Authentication", raw);
        root["request_id"] = requestId;
        return root;
    }

    // Body { answers: { IidqaAnswers: { QuestionSetId, Questions: [{ QuestionId, Choices: [{ Answer }] }] } }, requestId,
    // useProduction }. A quiz is answered once, in the environment that asked it, with one right choice per question.
    object QuizAnswers(JObject b)
    {
        if (!_quizzes.Remove(S(b, "requestId"), out var pending) || pending.Production != B(b, "useProduction"))
            return new { auth_status = "authentication_failure" };
        var quiz = pending.Person["quiz"];
        var answers = b["answers"]?["IidqaAnswers"];
        var given = (answers?["Questions"] as JArray)?.Cast<JObject>().ToList() ?? [];
        bool right = S(answers, "QuestionSetId") == S(quiz, "QuestionSetId")
            && given.Count == quiz["Questions"].Count()
            && quiz["Questions"].All(q => given.Any(g => S(g, "QuestionId") == S(q, "QuestionId")
                && g["Choices"] is JArray { Count: 1 } choices && S(choices[0], "Answer") == S(q, "Answer")));
        return new { auth_status = right ? "authentication_success" : "authentication_failure" };
    }

    // The seeded person named by the request's account_* fields (compared without case, spacing or zip+4).
    JObject Person(JObject b)
    {
        static string Norm(string s) => string.Join(' ', s.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
        static string Zip(string s) => s.Trim().Length > 5 ? s.Trim()[..5] : s.Trim();
        return Rows("identity").FirstOrDefault(p =>
            Norm(S(p, "first_name")) == Norm(S(b, "account_first_name")) && Norm(S(p, "last_name")) == Norm(S(b, "account_last_name"))
            && Norm(S(p, "address")) == Norm(S(b, "account_address_street1")) && Norm(S(p, "city")) == Norm(S(b, "account_address_city"))
            && Norm(S(p, "state")) == Norm(S(b, "account_address_state")) && Zip(S(p, "zip")) == Zip(S(b, "account_address_zip"))
            && Norm(S(p, "first_name")) != "");
    }

    // account_date_of_birth, yyyyMMdd.
    static DateTime? GivenBirthDate(JObject b) =>
        DateTime.TryParseExact(S(b, "account_date_of_birth"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

    static string PassOrFail(bool passed) => passed ? "pass" : "fail";

    static JObject HubResults(string workflow, string node, JObject raw) => new()
    {
        ["integration_hub_results"] = new JObject { [workflow] = new JObject { [node] = new JObject { ["tps_vendor_raw_response"] = raw } } },
    };
}
