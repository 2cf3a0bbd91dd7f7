using Universal.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Enums;
using Universal.Events;

namespace Universal.ViewModels
{
	/// <summary>
	/// View model used for the header 'Deals'
	/// <br/>Handles The TabBar/SubTabBar
	/// </summary>
	public partial class DealHeaderContentVM : ObservableObject
	{
		[ObservableProperty]
		private int _currentPoints;

		/// <summary>
		/// Currently selected main tab.
		/// </summary>
		[ObservableProperty]
		private CustomizableDealsTabVM? _selectedTab;

		/// <summary>
		/// Currently selected sub tab.
		/// </summary>
		[ObservableProperty]
		private CustomizableDealsTabVM? _selectedSubTab;

		[ObservableProperty]
		private CustomizableDealsTabVM[]? _mainTabs;
		/// <summary>
		/// Subtabs of the <see cref="SelectedTab"/>.
		/// </summary>
		[ObservableProperty]
		private CustomizableDealsTabVM[]? _subTabs;
		/// <summary>
		/// Number of <see cref="CustomizableDealsTabVM"/> in <see cref="MainTabs"/>. Used for sizing the Tabs - Must be at least 1.
		/// </summary>
		[ObservableProperty]
		private int _mainTabsCount = 1;
		/// <summary>
		/// Number of <see cref="CustomizableDealsTabVM"/> in <see cref="SubTabs"/>. Used for sizing the Tabs - Must be at least 1.
		/// </summary>
		[ObservableProperty]
		private int _subTabsCount = 1;

		public DealHeaderContentVM()
		{
			// MainTabs is still null here, so only CurrentPoints is set.
			UpdatePoints();
		}

		public void UpdatePoints()
		{
			if (_currentShell.SignedIn is false)
			{
				this.CurrentPoints = 0;
			}
			else
			{
				// Missing or non-numeric points show as 0.
				this.CurrentPoints = int.TryParse(_currentShell.CardMemberUser?.CurrentPoints ?? string.Empty, out int x) ? x : 0;
			}

			UpdateRedemptionTab();
		}

		public void ResetPoints()
		{
			this.CurrentPoints = 0;
			UpdateRedemptionTab();
		}

		private void UpdateRedemptionTab()
		{
			if (MainTabs is null) return;
			var redemptionTab = MainTabs.Where(x => x.TabType == TabTypes.Deals.Redemptions).FirstOrDefault();

			if (redemptionTab is null) return;
			// The n0 format adds group separators with no decimals, e.g. 12345 becomes "12,345" in
			// an en-US culture.
			redemptionTab.Subtext = $"You have {CurrentPoints:n0} points available.";

			// The subtext is re-sent only while the redemption tab is shown, so the visible header
			// picks up the new points.
			if (redemptionTab == SelectedTab)
				WeakReferenceMessenger.Default.Send(new SelectedTabMessage<TabTypes.Deals>(redemptionTab.TabType, redemptionTab.HasTextRow));
		}

		/// <summary>
		/// Gets the current <see cref="AppShell"/>.
		/// </summary>
		protected AppShell _currentShell => Shell.Current as AppShell;

		/// <summary>
		/// Loads the Tabs and configures them.
		/// </summary>
		/// <param name="tabTypeMask">Which tabs to load.</param>
		public void LoadTabs(TabTypes.Deals tabTypeMask)
		{
			List<CustomizableDealsTabVM> maintabs = new();
			List<CustomizableDealsTabVM> subtabs = new();

			if (tabTypeMask.HasFlag(TabTypes.Deals.Clubs) || tabTypeMask.HasFlag(TabTypes.Deals.Redemptions))
			{
				if (tabTypeMask.HasFlag(TabTypes.Deals.Deals))
					subtabs.Add(new(TabTypes.Deals.Deals));
				if (tabTypeMask.HasFlag(TabTypes.Deals.Coupons))
				{
					subtabs.Add(new(TabTypes.Deals.Coupons));
				}
				if (tabTypeMask.HasFlag(TabTypes.Deals.ForMeDeals) && !LoadedData.ExcludeSyrenoPromotions)
					subtabs.Add(new(TabTypes.Deals.ForMeDeals) { Background = Colors.Green });

				// A single subtab becomes the main tab itself, with no 'All Deals' grouping. Only
				// two or more subtabs get the grouping tab with HasSubtabs.
				if (subtabs.Count == 1)
					maintabs.Add(subtabs[0]);
				else if (subtabs.Count > 1)
					maintabs.Add(new(TabTypes.Deals.AllDeals) { HasSubtabs = true });

				if (tabTypeMask.HasFlag(TabTypes.Deals.Clubs))
					maintabs.Add(new(TabTypes.Deals.Clubs));
				if (tabTypeMask.HasFlag(TabTypes.Deals.Redemptions))
					maintabs.Add(new(TabTypes.Deals.Redemptions) { Subtext = $"You have {CurrentPoints:n0} points available." });
			}
			else
			{
				// Without Clubs or Redemptions, Deals is always shown, even if its flag is not in
				// the mask.
				maintabs.Add(new(TabTypes.Deals.Deals));
				if (tabTypeMask.HasFlag(TabTypes.Deals.Coupons))
					maintabs.Add(new(TabTypes.Deals.Coupons));
				if (tabTypeMask.HasFlag(TabTypes.Deals.ForMeDeals) && !LoadedData.ExcludeSyrenoPromotions)
					maintabs.Add(new(TabTypes.Deals.ForMeDeals));
			}

			this.MainTabs = maintabs.ToArray();
			this.SubTabs = subtabs.ToArray();
			// Cleared so that a stale subtab from the previous tab set is never looked up in the
			// new SubTabs.
			this.SelectedSubTab = null;
			// Floored at 1 because the counts size the tabs, so an empty row still gets a count of
			// 1.
			this.MainTabsCount = Math.Max(this.MainTabs.Length, 1);
			this.SubTabsCount = Math.Max(this.SubTabs.Length, 1);
		}

		/// <summary>
		/// Selects the specified tab, with the <paramref name="text"/> label.
		/// </summary>
		/// <param name="text">The main label of the tab to select.</param>
		public void SelectTab(string text)
		{
			int index = Array.FindIndex(MainTabs, x => x.DisplayText == text);
			// An unknown label leaves the selection unchanged.
			if (index == -1)
				return;
			SelectTab(index);
		}

		/// <summary>
		/// Selects the specified subtab, with the <paramref name="text"/> label.
		/// </summary>
		/// <param name="text">The main label of the tab to select.</param>
		public void SelectSubTab(string text)
		{
			int index = Array.FindIndex(SubTabs, x => x.DisplayText == text);
			if (index == -1)
				return;
			SelectSubTab(index);
		}

		/// <summary>
		/// Selects the specified <see cref="CustomizableDealsTabVM"/> at <paramref name="index"/>.
		/// </summary>
		public void SelectTab(int index)
		{
			this.SelectedTab = this.MainTabs[index];

			// Keeps exactly one tab in the row marked as selected.
			ResetRow(this.MainTabs, index);

			if (this.SelectedTab.HasSubtabs is false)
			{
				WeakReferenceMessenger.Default.Send(new SelectedTabMessage<TabTypes.Deals>(SelectedTab.TabType, SelectedTab.HasTextRow));
				return;
			}

			// Reselecting a tab with subtabs keeps the last chosen subtab. LoadTabs clears
			// SelectedSubTab, so after a reload the first subtab is selected.
			index = (SelectedSubTab is null) ? 0 : Array.IndexOf(SubTabs, SelectedSubTab);
			SelectSubTab(index);
		}

		/// <summary>
		/// Selects the specified <see cref="CustomizableDealsTabVM"/> at <paramref name="index"/>, and Sends a <see cref="SelectedTabMessage{Deals}"/> <see langword="event"/>.
		/// </summary>
		private void SelectSubTab(int index)
		{
			this.SelectedSubTab = this.SubTabs[index];
			ResetRow(this.SubTabs, index);

			// Subtab messages always report a text row, unlike main tabs, which pass their own
			// HasTextRow.
			WeakReferenceMessenger.Default.Send(new SelectedTabMessage<TabTypes.Deals>(this.SelectedSubTab.TabType, true));
		}

		private static void ResetRow(CustomizableDealsTabVM[] currentRow, int selectedIndex)
		{
			for (int i = 0; i < currentRow.Length; i++)
				currentRow[i].IsSelected = i == selectedIndex;
		}
	}
}
