using Universal.Models;
using Universal.ViewModels;

namespace Universal.Pages;

// Route "Transactions" (More "Loyalty Transactions", Profile): the member's transactions month by month.
[QueryProperty(nameof(CardMemberUser), nameof(CardMemberUser))]
public partial class Transactions : ContentPage
{
    private static AppShell _currentShell => Shell.Current as AppShell;

    // The member of the last visit: a member's first visit after signing in starts at this month.
    private static CardMemberUser _lastMember;

    public TransactionsVM TransactionsVM { get; private set; }

    // Sent by Profile; TransactionsVM reads the member from AppShell.CardMemberUser, which is the same one.
    public CardMemberUser CardMemberUser { get; set; }

    public Transactions(TransactionsVM vm)
    {
        InitializeComponent();

        if (_lastMember != _currentShell?.CardMemberUser)
            vm.SelectedDateRange = null;
        _lastMember = _currentShell?.CardMemberUser;

        BindingContext = TransactionsVM = vm;

        // The VM is shared by every visit: load afresh for this one (the member may have changed since).
        TransactionsVM.ClearTransactions();
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        await TransactionsVM.LoadData();
    }

    private async void DateRange_Changed(object sender, EventArgs e)
    {
        if (TransactionsVM.IsWorking || sender is not Picker { SelectedItem: DateRange range })
            return;

        TransactionsVM.SelectedDateRange = range;

        await TransactionsVM.InvokeAsyncTask(TransactionsVM.PopulateTransactions());
    }

    private async void Transaction_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is BindableObject { BindingContext: Transaction transaction })
        {
            await _currentShell.GoToAsync("TransactionDetails", new Dictionary<string, object>
            {
                ["Transaction"] = transaction,
            });
        }
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
