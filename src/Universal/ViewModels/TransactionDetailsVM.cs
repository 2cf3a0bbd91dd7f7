/*
 * Holds one transaction and loads its store and line details for display. The caller sets
 * Transaction before calling PopulateDetails, which does nothing while it is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui;
using Universal.Models;
using Location = Universal.Models.Transactions.Location;
using Universal.WebClients;

namespace Universal.ViewModels;

public partial class TransactionDetailsVM : ObservableObject {
	[ObservableProperty]
	private Transaction _transaction;
	[ObservableProperty]
	private ObservableCollection<TransactionDetail> _transactionDetails;
	[ObservableProperty]
	private Location _store;

	public TransactionDetailsVM() {}

	public async Task PopulateDetails() {
		if (Transaction is null) return;
		Store = Transaction.Store;
		// A null response becomes an empty list, so TransactionDetails is set to a collection on
		// every call that gets past the guard.
		var details = await SharedClient.GetTransactionDetails(Transaction.TransactionId) ?? [];
		TransactionDetails = [.. details];
	}
}
