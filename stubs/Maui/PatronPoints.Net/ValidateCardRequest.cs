// Stand-in for PatronPoints.Net, the loyalty back end's client library, which no registry serves: the sign-in
// request that the app hands to SharedClient.
namespace PatronPoints.Net;

public class ValidateCardRequest
{
    public List<string> CardNumberPrefixes { get; set; }
    public string CardNumber { get; set; }
    public string LastName { get; set; }
    public string AlternateId { get; set; }
    public string Password { get; set; }
    public bool UseLastName { get; set; }
}
