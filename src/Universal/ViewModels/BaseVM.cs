/*
 * Base for view models, holding a shared IsWorking flag that blocks a second action or navigation
 * while one is in progress. It also runs the common load sequence. LoadData checks connectivity,
 * returns early once loaded, reloads configuration if either configuration flag is false, and then
 * runs the subclass's _LoadData, recording its result in _isLoaded. _currentShell reads
 * Shell.Current anew on every access.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;
using Universal.Utilities;

namespace Universal.ViewModels
{
    #region View Models

    public abstract partial class BaseVM : ObservableObject
    {
        #region Properties

        /// <summary>
        /// Busy flag checked and set by every entry point below; a call made while it is true
        /// returns without doing anything.
        /// </summary>
        [ObservableProperty]
        private bool _IsWorking;

        /// <summary>
        /// Returns true only when data loaded fully; LoadData stores this in _isLoaded.
        /// </summary>
        protected abstract Task<bool> _LoadData();

        /// <summary>
        /// Once true, LoadData does nothing further until a subclass sets it back to false.
        /// </summary>
        protected bool _isLoaded { get; set; } = false;

        /// <summary>
        /// Null when the current shell is not an AppShell, because of the as cast.
        /// </summary>
        protected AppShell _currentShell => Shell.Current as AppShell;

        #endregion Properties

        #region Page Navigation

        public async Task InvokeAction(Action action)
        {
            if (IsWorking)
                return;

            IsWorking = true;

            // Forces an asynchronous yield, so control returns to the caller before the action
            // runs.
            await Task.Delay(1);

            try
            {
                action();
            }
            finally
            {
                // The flag is reset even if the action throws; the exception still propagates to
                // the caller.
                IsWorking = false;
            }
        }

        public async Task InvokeAsyncTask(Task task)
        {
            if (IsWorking)
                return;

            IsWorking = true;

            await Task.Delay(1);

            try
            {
                // The task is already running when passed in; awaiting it here keeps IsWorking
                // true until it completes. Any exception it throws is caught and discarded, and
                // the flag is then reset below.
                await task;

                IsWorking = false;

                return;
            }
            catch { }

            IsWorking = false;
        }

        public async Task NavigateAsync(Page p)
        {
            if (IsWorking)
                return;

            IsWorking = true;

            try
            {
                await _currentShell.Navigation.PushAsync(p);
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }

        public async Task NavigateAsync(string pageName, Dictionary<string, object> keyValues = null)
        {
            if (IsWorking)
                return;

            IsWorking = true;

            try
            {
                if (keyValues == null)
                    await _currentShell.GoToAsync(pageName, true);
                else
                    await _currentShell.GoToAsync(pageName, true, keyValues);
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }

        public void NavigateToTab(string tabName = "Home")
        {
            if (IsWorking)
                return;

            IsWorking = true;

            try
            {
                _currentShell.ClearNavigationStack();

                // If no tab has that title, FirstOrDefault yields null and that null is assigned
                // as the current item.
                _currentShell.CurrentItem = _currentShell.BottomNavigationBar.Items.FirstOrDefault(tab => tab.Title == tabName);

                // The finally block still runs after this return, so IsWorking is cleared on both
                // paths.
                return;
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
            finally
            {
                IsWorking = false;
            }
        }

        #endregion Page Navigation

        public async Task LoadData()
        {
            try
            {
                // When offline, the NoInternet route is shown and _isLoaded stays unchanged, so a
                // later call retries the load.
                if (!_currentShell.GetConnectivity())
                {
                    IsWorking = false;
                    await _currentShell.GoToAsync("NoInternet");
                    return;
                }

                if (_isLoaded)
                {
                    IsWorking = false;

                    return;
                }

                IsWorking = true;

                await Task.Delay(1);

                if (!_currentShell._ConfigurationsLoadedSuccessfully || !App.InitialLoadConfigurationsLoadedSuccessfully)
                {
                    // A failed configuration load stops the sequence before _LoadData is called.
                    if (!await _currentShell.LoadConfigurationAttributes())
                    {
                        IsWorking = false;
                        return;
                    }
                }

                var result = await _LoadData();

                // A false result leaves the view model unloaded, so the next LoadData call runs
                // _LoadData again.
                _isLoaded = result;

                IsWorking = false;
            }
            catch (Exception ex)
            {
                // Exceptions from configuration loading or _LoadData end up here; _isLoaded keeps
                // its previous value.
                StaticUtilities.DebugMessage(ex.Message);

                IsWorking = false;
            }
        }
    }

    #endregion View Models
}
