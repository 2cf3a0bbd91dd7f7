/*
 * Reloads configuration through the shell and raises IsWorking while the load runs.
 */
using Universal.Models;
using Universal.Utilities;
using Microsoft.Maui.Networking;
using Universal.Pages;

namespace Universal.ViewModels;

public class NoInternetVM: BaseVM
{
    public NoInternetVM() : base()
    {

    }

    protected override async Task<bool> _LoadData()
    {
        IsWorking = true;
        if (_currentShell is not null)
        await _currentShell.LoadConfigurationAttributes();
        IsWorking = false;

        return true;
    }
    /// <summary>
    /// Unlike _LoadData, this reports success only when the shell exists and marks its
    /// configurations as loaded.
    /// </summary>
    public async Task<bool> LoadConfigurationData()
    {
        IsWorking = true;
        if (_currentShell is not null)
            await _currentShell.LoadConfigurationAttributes();
        IsWorking = false;
        if (_currentShell?._ConfigurationsLoadedSuccessfully == true)
        {
            return true;
        }
        return false;
    }
}
