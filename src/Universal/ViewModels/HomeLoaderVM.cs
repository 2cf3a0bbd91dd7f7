namespace Universal.ViewModels;

/// <summary>
/// The splash page shown while the configuration loads.
/// </summary>
public class HomeLoaderVM : BaseVM
{
    protected override async Task<bool> _LoadData()
    {
        IsWorking = true;
        if (_currentShell is not null)
            await _currentShell.LoadConfigurationAttributes();
        IsWorking = false;

        return true;
    }
}
