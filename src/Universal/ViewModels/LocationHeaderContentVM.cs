/*
 * Builds and tracks the tab row of the locations header. LoadTabs turns a flags mask into tab view
 * models: Map always comes first, followed by List, Details and Favorites in that fixed order when
 * their flags are set. SelectTab marks one tab as selected and broadcasts the choice through
 * WeakReferenceMessenger. LoadTabs must run before either SelectTab overload, because both read
 * MainTabs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.CompilerServices;
using Universal.Enums;
using Universal.Events;

namespace Universal.ViewModels
{
    public partial class LocationHeaderContentVM : ObservableObject
    {
        [ObservableProperty]
        private CustomizableLocationsTabVM _selectedTab;

        [ObservableProperty]
        private CustomizableLocationsTabVM[] _mainTabs;

        [ObservableProperty]
        private int _mainTabsCount = 1;

        protected AppShell _currentShell => Shell.Current as AppShell;
        public TabTypes.Locations TabReadout { get; private set; }
        

        public LocationHeaderContentVM()
        {

        }


        public void LoadTabs(TabTypes.Locations tabTypeMask)
        {
            TabReadout = tabTypeMask;
            var tabsList = new List<CustomizableLocationsTabVM>() { new CustomizableLocationsTabVM(TabTypes.Locations.Map) };

            if (tabTypeMask.HasFlag(TabTypes.Locations.List))
            {
                tabsList.Add(new CustomizableLocationsTabVM(TabTypes.Locations.List));
            }

            if (tabTypeMask.HasFlag(TabTypes.Locations.Details))
            {
                tabsList.Add(new CustomizableLocationsTabVM(TabTypes.Locations.Details));
            }

            if (tabTypeMask.HasFlag(TabTypes.Locations.Favorites))
            {
                tabsList.Add(new CustomizableLocationsTabVM(TabTypes.Locations.Favorites));
            }

            MainTabs = tabsList.ToArray();
            MainTabsCount = Math.Max(MainTabs.Length, 1);
        }

        public void SelectTab(string text)
        {
            // Matches DisplayText exactly and case-sensitively; text that matches no tab leaves
            // the selection unchanged and sends no message.
            var index = Array.FindIndex(MainTabs, x => x.DisplayText == text);
            if (index == -1) { return; }

            SelectTab(index);
        }

        public void SelectTab(int index)
        {
            // An index outside MainTabs throws IndexOutOfRangeException before any state changes.
            SelectedTab = MainTabs[index];
            ResetRow(MainTabs, index);
            // Listeners receive the tab type and whether the tab has a text row, not the tab
            // object itself.
            WeakReferenceMessenger.Default.Send(new SelectedTabMessage<TabTypes.Locations>(SelectedTab.TabType, SelectedTab.HasTextRow));
        }

        static void ResetRow(CustomizableLocationsTabVM[] currentRow, int selectedIndex)
        {
            for (int x = 0; x < currentRow.Length; x++)
            {
                // Every tab is rewritten, so exactly one ends up selected when the index is in
                // range.
                currentRow[x].IsSelected = x == selectedIndex;
            }
        }
    }
}
