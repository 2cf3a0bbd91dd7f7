/*
 * Shows one transaction. Shell sets Transaction from the navigation query, which stores it
 * directly in TransactionDetailsVM. OnNavigatedTo then asks the VM to PopulateDetails.
 */
using Universal.Models;
using Universal.ViewModels;

namespace Universal.Pages;

// Route "TransactionDetails", opened from Transactions with {"Transaction": transaction}.
[QueryProperty(nameof(Transaction), nameof(Transaction))]
public partial class TransactionDetails : ContentPage
{
    public TransactionDetailsVM TransactionDetailsVM { get; private set; }

    public TransactionDetails(TransactionDetailsVM vm)
    {
        InitializeComponent();

        BindingContext = TransactionDetailsVM = vm;
    }

    /// <summary>
    /// There is no backing field: the transaction lives only in the VM, so the constructor must set
    /// the VM before Shell applies the query.
    /// </summary>
    public Transaction Transaction
    {
        get => TransactionDetailsVM.Transaction;
        set => TransactionDetailsVM.Transaction = value;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        await TransactionDetailsVM.PopulateDetails();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
