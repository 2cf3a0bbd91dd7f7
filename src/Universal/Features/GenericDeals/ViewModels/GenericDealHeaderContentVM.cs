/*
 * Splits a list of deal tab names into up to three rows of tab view models for binding, and tracks
 * which tab is selected. LoadTabs builds the tabs, sizes the rows as evenly as possible, fills the
 * row arrays in order, then selects the first tab. Both SelectTab overloads address a tab by a
 * flat index that counts across row one, then row two, then row three. The int overload picks the
 * tab, broadcasts a SelectedGenericTabMessage through the default WeakReferenceMessenger, and sets
 * IsSelected so that only that tab is marked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System;
using Universal.Events;
using Universal.Enums;
using Universal.Enums.TabTypes;

namespace Universal.ViewModels;

public partial class GenericDealHeaderContentVM : ObservableObject
{
    #region === Visuals + Data Binding ( + Helpers ) ===
    [ObservableProperty]
    private CustomizableGenericDealsTabVM _selectedTab;


    /// <summary>
    /// Rows aim for at most this many tabs, but because there are only three rows, more than nine
    /// tabs go over it. For example, ten tabs give rows of 4, 3 and 3.
    /// </summary>
    private const int maxPerRow = 3;

    [ObservableProperty]
    private CustomizableGenericDealsTabVM[] _rowOneTabs;

    [ObservableProperty]
    private CustomizableGenericDealsTabVM[] _rowTwoTabs;

    [ObservableProperty]
    private CustomizableGenericDealsTabVM[] _rowThreeTabs;


    [ObservableProperty]
    private int _tabsCount = 1;

    /// <summary>
    /// The row counts drive the flat-index mapping in SelectTab, so they must match the lengths of
    /// the row arrays. LoadTabs sets the counts before it builds the arrays.
    /// </summary>
    [ObservableProperty]
    private int _rowOneTabsCount = 1;

    [ObservableProperty]
    private int _rowTwoTabsCount = 1;

    [ObservableProperty]
    private int _rowThreeTabsCount = 1;

    int _currentPoints;



    protected AppShell? _currentShell => Shell.Current as AppShell;

    #endregion === Visuals + Data Bindings ( + Helpers ) ===

    public GenericDealHeaderContentVM()
    {
    }

    public void LoadTabs(GenericTabs tabTypeMask, List<string> allTabs)
    {
        List<CustomizableGenericDealsTabVM> tabs = new List<CustomizableGenericDealsTabVM>();

        if (allTabs.Count > 0)
        {
            for (int x = 0; x < allTabs.Count; x++)
            {
                // Each tab's type comes from its position in allTabs, cast to GenericTabs.
                tabs.Add(new CustomizableGenericDealsTabVM((GenericTabs)x, allTabs[x]));
            }
        }
        else
        {
            // With no names, a single ALL DEALS tab of type Zero is used, so there is always at
            // least one tab.
            tabs.Add(new CustomizableGenericDealsTabVM(GenericTabs.Zero, "ALL DEALS"));
        }

        int index = 0;
        int totalTabs = tabs.Count;
        // This is the ceiling of count / 3, capped at 3. For example, 5 tabs give 2 rows, 7 give
        // 3, and 12 also give 3.
        int rowCount = Math.Min((tabs.Count + maxPerRow - 1) / maxPerRow, 3);
        // Tabs are spread evenly and each leftover tab goes to one of the first rows. For example,
        // 7 tabs give base 2 and remainder 1, so rows of 3, 2, 2; 5 tabs give rows of 3 and 2; 4
        // give 2 and 2. The counts always add up to the tab count.
        int baseCount = tabs.Count / rowCount;
        int remainder = tabs.Count % rowCount;


        switch (rowCount)
        {
            case >= 3:
                RowOneTabsCount = baseCount + (remainder > 0 ? 1 : 0);
                RowTwoTabsCount = baseCount + (remainder > 1 ? 1 : 0);
                RowThreeTabsCount = baseCount;
                break;
            case 2:
                RowOneTabsCount = baseCount + (remainder > 0 ? 1 : 0);
                RowTwoTabsCount = baseCount;
                RowThreeTabsCount = 0;
                break;
            case 1:
                RowOneTabsCount = baseCount;
                RowTwoTabsCount = 0;
                RowThreeTabsCount = 0;
                break;
            case 0:
                RowOneTabsCount = 1;
                RowTwoTabsCount = 0;
                RowThreeTabsCount = 0;
                tabs.Add(new CustomizableGenericDealsTabVM(GenericTabs.Zero, "ALL DEALS"));
                break;

        }
        // Rows two and three are cleared first so that a layout with fewer rows does not keep
        // arrays from an earlier load.
        RowTwoTabs = RowThreeTabs = null;
        RowOneTabs = tabs.GetRange(index, RowOneTabsCount).ToArray();
        index += RowOneTabsCount;
        if (RowTwoTabsCount > 0)
        {
            RowTwoTabs = tabs.GetRange(index, RowTwoTabsCount).ToArray();
            index += RowTwoTabsCount;
        }
        if (RowThreeTabsCount > 0)
        {
            RowThreeTabs = tabs.GetRange(index, RowThreeTabsCount).ToArray();
        }

        // Selecting the first tab marks it and sends the selection message, so every load ends
        // with a tab selected.
        SelectTab(0, tabs[0].DisplayText);
    }

    public void SelectTab(string text)
    {
        CustomizableGenericDealsTabVM[] rowOne = RowOneTabs ?? Array.Empty<CustomizableGenericDealsTabVM>();
        CustomizableGenericDealsTabVM[] rowTwo = RowTwoTabs ?? Array.Empty<CustomizableGenericDealsTabVM>();
        CustomizableGenericDealsTabVM[] rowThree = RowThreeTabs ?? Array.Empty<CustomizableGenericDealsTabVM>();

        int offset = 0;
        // The rows are joined in display order, so a position found here equals the flat index
        // that SelectTab(int, string) expects.
        CustomizableGenericDealsTabVM[] allRows = new CustomizableGenericDealsTabVM[rowOne.Length + rowTwo.Length + rowThree.Length];
        rowOne.CopyTo(allRows.AsSpan().Slice(offset, rowOne.Length));
        offset += rowOne.Length;
        rowTwo.CopyTo(allRows.AsSpan().Slice(offset, rowTwo.Length));
        offset += rowTwo.Length;
        rowThree.CopyTo(allRows.AsSpan().Slice(offset, rowThree.Length));
        offset += rowThree.Length;

        // On duplicate names the first match wins; an unknown name does nothing.
        var index = Array.FindIndex(allRows, x => x.DisplayText == text);
        if (index == -1)
        {
            return;
        }

        SelectTab(index, text);
    }


    public void SelectTab(int index, string tabName)
    {
        int rowOneIndex = -1;
        int rowTwoIndex = -1;
        int rowThreeIndex = -1;

        // A flat index maps to a row by subtracting the counts of earlier rows. With rows 3, 2, 2,
        // index 4 is row two, position 1. An index past the total leaves SelectedTab unchanged;
        // all three row indexes stay -1, so every IsSelected is cleared.
        if (index < RowOneTabsCount)
        {
            SelectedTab = RowOneTabs![index];
            rowOneIndex = index;
        }
        else if (index < RowOneTabsCount + RowTwoTabsCount)
        {
            SelectedTab = RowTwoTabs![index - RowOneTabsCount];
            rowTwoIndex = index - RowOneTabsCount;
        }
        else if (index < RowOneTabsCount + RowTwoTabsCount + RowThreeTabsCount)
        {
            SelectedTab = RowThreeTabs![index - (RowOneTabsCount + RowTwoTabsCount)];
            rowThreeIndex = index - (RowOneTabsCount + RowTwoTabsCount);
        }


        // This is sent before the IsSelected flags are updated, and it carries the selected tab's
        // type with the given name.
        WeakReferenceMessenger.Default.Send(new SelectedGenericTabMessage<GenericTabs>(SelectedTab.TabType, tabName));

        ResetRow(RowOneTabs!, rowOneIndex);
        if (RowTwoTabsCount > 0 && RowTwoTabs != null)
        {
            ResetRow(RowTwoTabs, rowTwoIndex);
        }
        if (RowThreeTabsCount > 0 && RowThreeTabs != null)
        {
            ResetRow(RowThreeTabs, rowThreeIndex);
        }
    }
    /// <summary>
    /// Marks only selectedIndex in the row; passing -1 unmarks the whole row.
    /// </summary>
    private static void ResetRow(CustomizableGenericDealsTabVM[] currentRow, int selectedIndex)
    {
        for (int x = 0; x < currentRow.Length; x++)
        {
            currentRow[x].IsSelected = x == selectedIndex;
        }
    }
}
