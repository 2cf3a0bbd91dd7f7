/*
 * Landing page that shows optional instructions from shared loaded data and pushes a sign-in or
 * registration page, each given a new view model, onto the Shell navigation stack.
 */
namespace Universal.Pages;
public partial class SignInRegisterBase : ContentPage
{
	public SignInRegisterBase ()
	{
		InitializeComponent();
		// Runs after InitializeComponent, because lInstructions exists only once the XAML has
		// loaded.
		SetInstructions();
		SetSemicircle();
    }
	public void SignIn_Tapped(object sender, EventArgs e)
	{
        Shell.Current.Navigation.PushAsync(new SignIn(new ViewModels.SignInVM()));
    }
    public void Register_Tapped(object sender, EventArgs e)
    {
        Shell.Current.Navigation.PushAsync(new Register(new ViewModels.RegisterVM()));
    }

    public void SetSemicircle()
	{
		
    }
    public void SetInstructions()
    {
        // On null or empty text, the label keeps its XAML text and visibility.
        if (!string.IsNullOrEmpty(Utilities.LoadedData.SignInRegisterBaseInstructions))
        {
            lInstructions.Text = Utilities.LoadedData.SignInRegisterBaseInstructions;
            lInstructions.IsVisible = true;
        }
    }
    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
