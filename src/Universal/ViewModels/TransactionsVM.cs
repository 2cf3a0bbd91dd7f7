/*
 * Lists a card member's transactions by date range. _LoadData finds the earliest transaction date,
 * builds ranges stepping back from the current one until one holds that date, and then loads the
 * transactions for the selected range. Server records are filtered, sorted and mapped into display
 * models with store logos resolved.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui;
using Universal.Models;
using Location = Universal.Models.Transactions.Location;
using Universal.WebClients;
using Universal.Utilities;

namespace Universal.ViewModels;

public partial class TransactionsVM : BaseVM {
	[ObservableProperty]
	private ObservableCollection<Transaction> _transactions;
	[ObservableProperty]
	private ObservableCollection<DateRange> _dateRanges;
	[ObservableProperty]
	private DateRange _selectedDateRange; 
	[ObservableProperty]
	private bool _hasDateOptions;

	public TransactionsVM() {
		_transactions = [];
		_dateRanges = [];
	}

	protected override async Task<bool> _LoadData() {
		// Without a card id nothing is fetched and false is returned.
		if (_currentShell.CardMemberUser?.CardID == null) return false;

		var earliestTransactionDate = await GetEarliestTransactionDate();
		PopulateDateRanges(earliestTransactionDate);
		await PopulateTransactions();
		return true;
	}

	public async Task PopulateTransactions() {
		// Does nothing unless the card id parses as an int and a range has been selected.
		if (!int.TryParse(_currentShell.CardMemberUser?.CardID, out int cardId) || SelectedDateRange == null) return;
		var unformattedTransactions = await SharedClient.GetTransactions(cardId, SelectedDateRange.Start, SelectedDateRange.End);
		if (unformattedTransactions == null)
			Transactions = [];
		else
			Transactions = [.. unformattedTransactions.Where(x => SelectedDateRange.Contains(x.TransactionDate)).OrderByDescending(x => x.TransactionDate).Select(MapToTransaction).Where(x => x != null)];
	}
	public void ClearTransactions() {
		Transactions.Clear();
		_isLoaded = false;
	}
	
	/// <summary>
	/// Fetches every transaction only to find the earliest date. It returns null when there are
	/// none or the card id does not parse. Dates more than a year back are clamped to the first of
	/// the month one year ago, so a date two years back becomes day 1 of that month last year.
	/// </summary>
	private async Task<DateTime?> GetEarliestTransactionDate() {
		if (!int.TryParse(_currentShell.CardMemberUser?.CardID, out int cardId)) return null;

		var unformattedTransactions = await SharedClient.GetTransactions(cardId) ?? [];
		var createdDateTime = unformattedTransactions.Any() ? unformattedTransactions.Min(x => x.TransactionDate).Date : (DateTime?)null;

		var oneYearAgo = DateTime.Now.AddYears(-1);
		if (createdDateTime != null && createdDateTime.Value < oneYearAgo)
			createdDateTime = new DateTime(oneYearAgo.Year, oneYearAgo.Month, 1);
		return createdDateTime;
	}

	private void PopulateDateRanges(DateTime? earliestTransactionDate) {
		DateRanges = [];
		var item = new DateRange();
		// An existing selection is kept, and only a first load selects the starting range.
		SelectedDateRange ??= item;
		// Each range is added and then stepped back with the -- operator until one contains the
		// earliest date; that range is added after the loop. With a null date, only the starting
		// range is listed.
		while (earliestTransactionDate != null && !item.Contains(earliestTransactionDate.Value)) {
            DateRanges.Add(item);
			item--;
		}
        DateRanges.Add(item);
		HasDateOptions = DateRanges.Count > 1;
	}
	private static Transaction MapToTransaction(SyrenoAppTransaction x) {
		if (x == null) return null;
		return new Transaction {
			DiscountAmount = x.DiscountAmount,
			TaxAmount = x.TaxAmount,
			TotalItems = x.TotalItems,
			TransactionAmount = x.TransactionAmount,
			TransactionDate = x.TransactionDate,
			TransactionId = x.TransactionId,
			StoreId = x.StoreId,
			Store = MapToLocation(x.Store)
		};
	}

	private static Location MapToLocation(SyrenoAppLocation x) {
		if (x == null) return null;
		return new Location {
			Address1 = x.Address1,
			Address2 = x.Address2,
			Amenities = string.Empty,
			BrandLogoFileNameUrl = string.IsNullOrEmpty(x.BrandLogoFileNameUrl) ? "fuel.png" : $"{SharedClient._imageUrl}Images/{x.BrandLogoFileNameUrl}",
			City = x.City,
			CorporateLogoFileNameUrl = string.IsNullOrEmpty(x.CorporateLogoFileNameUrl) ? "store_icon.png" : $"{SharedClient._imageUrl}Images/{x.CorporateLogoFileNameUrl}",
			LocationId = x.StoreId,
			LocationName = x.Name,
			State = x.State,
			StoreImagePath = x.CorporateLogoFileName,
			Zip = x.ZipCode
		};
	}
}
