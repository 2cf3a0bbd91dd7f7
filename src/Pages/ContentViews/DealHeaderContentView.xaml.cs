/*
 * Serves as a deals header that passes tab and sub-tab taps, plus sign-in, sign-out and
 * points-update messages, to its view model. SetVM has to run before any tap or message is
 * handled, because every handler uses DealHeaderContentVM, which is null until then.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.ViewModels;

namespace Universal.Pages.ContentViews;

public partial class DealHeaderContentView : ContentView
{
	public DealHeaderContentVM DealHeaderContentVM { get; private set; }

	public DealHeaderContentView()
	{
		InitializeComponent();

		// The weak-reference messenger does not keep this view alive through these registrations.
		WeakReferenceMessenger.Default.Register<UpdatePointsMessage>(this, HandleUpdatePointsMessage);
		WeakReferenceMessenger.Default.Register<SignInMessage>(this, HandleSignInMessage);
		WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignOutMessage);
	}

	public void SetVM(DealHeaderContentVM vm, Enums.TabTypes.Deals tabTypeMask)
	{
		BindingContext = DealHeaderContentVM = vm;
		DealHeaderContentVM.LoadTabs(tabTypeMask);
	}

	private void ButtonTab_Tapped(object sender, EventArgs e)
	{
		if (sender is Button btn)
		{
			// A Button is matched by its visible text, and an ImageButton by its CommandParameter
			// as a string, which is null when no parameter is set.
			DealHeaderContentVM.SelectTab(btn.Text);
		}
		else if (sender is ImageButton ibtn)
		{
			var commandParameter = ibtn.CommandParameter?.ToString();

			DealHeaderContentVM.SelectTab(commandParameter);
		}
	}

	private void ButtonSubTab_Tapped(object sender, EventArgs e)
	{
		if (sender is Button btn)
		{
			DealHeaderContentVM.SelectSubTab(btn.Text);
		}
		else if (sender is ImageButton ibtn)
		{
			var commandParameter = ibtn.CommandParameter?.ToString();

			DealHeaderContentVM.SelectSubTab(commandParameter);
		}
		else if (sender is Border border && border.Content is ImageButton borderImageButton)
		{
			// A Border counts only when its Content is an ImageButton, so a tap on any other
			// Border is ignored.
			var commandParameter = borderImageButton.CommandParameter?.ToString();

			DealHeaderContentVM.SelectSubTab(commandParameter);
		}
	}

	private void HandleSignInMessage(object recipient, SignInMessage message)
	{
		// Sign-in refreshes points the same way an update message does, while sign-out resets
		// them.
		DealHeaderContentVM.UpdatePoints();
	}

	private void HandleSignOutMessage(object recipient, SignOutMessage message)
	{
		DealHeaderContentVM.ResetPoints();
	}

	private void HandleUpdatePointsMessage(object recipient, UpdatePointsMessage message)
	{
		DealHeaderContentVM.UpdatePoints();
	}

	public void SetCurrentTab(string? tabName = null)
	{
		// A named tab always wins; with no name, index 0 is chosen only when nothing is selected
		// yet, so an existing selection is kept.
		if (tabName is not null)
		{
			DealHeaderContentVM.SelectTab(tabName);
		}
		else if (DealHeaderContentVM.SelectedTab is null)
		{
			DealHeaderContentVM.SelectTab(0);
		}
	}
}
