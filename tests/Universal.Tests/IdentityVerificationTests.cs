/*
 * Drives the identity-verification client against the test server. Each Person is turned into the
 * request types the verification pages send, the client call is awaited, and the nested vendor
 * response is unpacked into the statuses the pages read. Verify and VerifyCyrotor cover the plain
 * and the birth-date-only products, a local Verify covers the last-four-SSN product, and the quiz
 * test fetches a question set, answers it and reads the final status. Every test needs the server
 * started before the first client call, which the constructor ensures.
 */
using Newtonsoft.Json;
using Universal.Models;
using Universal.ModelsQuiz;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;
using AnswerChoice = Universal.Models.Choice;
using AnswerQuestion = Universal.Models.Question;

namespace Universal.Tests;

/// <summary>
/// SharedLexisNexisClient against the identity stand-in, the requests built and the answers read as AgeVerifyStageOne
/// and TalrizoIdentityQuiz do (their production methods, as for a back end that is not a dev or QA host).
/// </summary>
public class IdentityVerificationTests
{
    public IdentityVerificationTests() => _ = TestApp.Server; // UNIVERSAL_IDENTITY_URL is set before the client reads it

    // The form as the member fills it in; the pages send its fields in capitals, the birth date as yyyyMMdd.
    record Person(string First, string Last, string Street, string City, string Zip, string Born)
    {
        /// <summary>
        /// State, phone and email are fixed here, so two people differ only in name, street, city,
        /// ZIP and birth date; the birth date is not on this form and is added to each request.
        /// </summary>
        public AgeVerifyVM Form => new() { FirstName = First, LastName = Last, Address = Street, City = City, State = "OH", ZipCode = Zip, PhoneNumber = "6145550101", Email = "a@mail.example" };

        /// <summary>
        /// The request is built from the form, then account_date_of_birth is overwritten with the
        /// person's yyyyMMdd string.
        /// </summary>
        public LexisNexisInstantVerifyCYROTORRequest CyrotorRequest => new(Form) { account_date_of_birth = Born };

        // The other requests carry the same account_* fields.
        public T Request<T>() => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(CyrotorRequest));
    }

    /// <summary>
    /// The adult whose details all match; the tests change one field at a time from here with
    /// `with`.
    /// </summary>
    static readonly Person Alice = new("Alice", "Walker", "100 Main St", "Columbus", "43215", "19850412");
    /// <summary>
    /// Born 6000 days before today, about 16.4 years (6000 / 365.25), so the age check fails while
    /// the full birth date still matches.
    /// </summary>
    static readonly Person Tyler = new("Tyler", "Brooks", "9 Birch Ln", "Columbus", "43214", DateTime.Today.AddDays(-6000).ToString("yyyyMMdd"));
    /// <summary>
    /// The five checks every passing case must report as "pass"; each test appends the one check
    /// that belongs to its product.
    /// </summary>
    static readonly string[] PrimaryFive = ["Age_Verification", "DOBFullVerified", "DOBMonthYearVerified", "DOBYearVerified", "LexIDDeathMatch"];

    // Products[0] is the discovery; the page reads the checks of Products[1] by name.
    static (string Discovery, Dictionary<string, string> Items) Read(InstantVerifyRawResponse raw) =>
        (raw.Products[0].ProductStatus, raw.Products[1].Items.ToDictionary(i => i.ItemName, i => i.ItemStatus));

    /// <summary>
    /// Round-trips the person through the plain request type, awaits the client and walks the
    /// nested result down to the raw vendor response before reading it.
    /// </summary>
    static async Task<(string, Dictionary<string, string>)> Verify(Person person) =>
        Read((await SharedLexisNexisClient.InstantVerify(person.Request<LexisNexisInstantVerifyRequest>())).integration_hub_results._6x1vt4mkInstantVerify.InstantVerify.tps_vendor_raw_response);

    /// <summary>
    /// This product gives its verdict as the status of the second product, not item by item.
    /// </summary>
    static async Task<string> VerifyCyrotor(Person person) =>
        (await SharedLexisNexisClient.InstantVerifyCYROTORProduction(person.CyrotorRequest))
            .integration_hub_results._a0v1amvr_CYROTOR.InstantID.tps_vendor_raw_response.Products[1].ProductStatus;

    [Fact]
    public async Task InstantVerifyPassesAMatchingAdultOnly()
    {
        var (discovery, items) = await Verify(Alice);
        Assert.Equal("pass", discovery);
        // Items is a dictionary, so a check name the server leaves out throws instead of passing.
        Assert.All(PrimaryFive.Append("IdentityOccupancyVerified"), name => Assert.Equal("pass", items[name]));

        (discovery, items) = await Verify(Tyler);
        Assert.Equal(("pass", "fail", "pass"), (discovery, items["Age_Verification"], items["DOBFullVerified"]));

        (discovery, items) = await Verify(Alice with { Born = "19850413" });
        // A birth day one later (13 instead of 12) breaks the full-date match while month and year
        // still match.
        Assert.Equal(("pass", "fail", "pass"), (discovery, items["DOBFullVerified"], items["DOBMonthYearVerified"]));

        // Both go through the production method; the tuple awaits the adult's call before the
        // minor's.
        Assert.Equal(("pass", "fail"), (await VerifyCyrotor(Alice), await VerifyCyrotor(Tyler)));
    }

    [Fact]
    public async Task InstantVerifyWithSsn4MatchesTheLastFourDigits()
    {
        async Task<(string, Dictionary<string, string>)> Verify(string ssn4)
        {
            // Starts from the same account fields, then adds the four digits and the id type this
            // product expects.
            var request = Alice.Request<LexisNexisInstantVerifySsn4Request>();
            (request.national_id_number, request.national_id_type) = (ssn4, "US_SSN4");
            var answer = await SharedLexisNexisClient.InstantVerifyLast4Ssn(request);
            return Read(answer.integration_hub_results._6x1vt4mkInstantVerifySSN4.InstantID.tps_vendor_raw_response);
        }

        var (discovery, items) = await Verify("4821");
        Assert.Equal("pass", discovery);
        Assert.All(PrimaryFive.Append("Ssn4FullNameMatch"), name => Assert.Equal("pass", items[name]));

        (discovery, items) = await Verify("4822");
        // "4822" differs from the matching digits in the last place only: the SSN4-to-name check
        // fails while the birth date is still verified.
        Assert.Equal(("pass", "fail", "pass"), (discovery, items["Ssn4FullNameMatch"], items["DOBFullVerified"]));
    }

    [Fact]
    public async Task QuizPassesOnlyOnTheRightAnswers()
    {
        // Each question id mapped to its correct choice id; the test also checks the server sends
        // exactly these questions in this order.
        var right = new Dictionary<string, string> { ["510101"] = "5101011", ["510102"] = "5101022", ["510103"] = "5101033" };

        // The choice picked is the first one for which "is the right choice" differs from "is the
        // question to get wrong": for other questions that is the right choice, for wrongQuestion
        // the first choice that is not. With null every answer is right.
        async Task<string> Answer(string wrongQuestion)
        {
            var quiz = await SharedLexisNexisClient.InstantIdQuizVersionOneProduction(Alice.Request<LexisNexisInstantIdQandARequest>());
            var products = quiz.integration_hub_results._6x1vt4mkauthquiz.Authentication.tps_vendor_raw_response.Products;
            // Single also fails the test if a product type is missing or repeated.
            Assert.Equal("pass", products.Single(p => p.ProductType == "Velocity").ProductStatus);
            var set = products.Single(p => p.ProductType == "IIDQA").QuestionSet;
            Assert.Equal(right.Keys, set.Questions.Select(q => q.QuestionId));
            Assert.All(set.Questions, q => Assert.Equal(5, q.Choices.Count)); // the page shows five choices a question

            // The page sends the picked choice's id for each question.
            var answers = new IidqaAnswers
            {
                QuestionSetId = Convert.ToInt64(set.QuestionSetId),
                Questions = set.Questions.Select(q => new AnswerQuestion
                {
                    QuestionId = Convert.ToInt64(q.QuestionId),
                    Choices = [new AnswerChoice { Answer = q.Choices.First(c => (c.ChoiceId == right[q.QuestionId]) != (q.QuestionId == wrongQuestion)).ChoiceId }],
                }).ToList(),
            };
            // The answers are tied to their quiz by request_id, so each Answer call fetches a
            // fresh quiz first.
            return (await SharedLexisNexisClient.InstantIdQuizAnswers(new() { IidqaAnswers = answers }, quiz.request_id, true)).auth_status;
        }

        Assert.Equal("authentication_success", await Answer(null));
        // One wrong answer of three is enough for a failure.
        Assert.Equal("authentication_failure", await Answer("510102"));
    }
}
