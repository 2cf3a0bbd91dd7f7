/*
 * ScrollView subclass that adds nothing; its constructor only runs base setup.
 */
namespace Universal.Pages;

public class FixedScrollview : ScrollView
{
    public FixedScrollview()
    {
    }
}
