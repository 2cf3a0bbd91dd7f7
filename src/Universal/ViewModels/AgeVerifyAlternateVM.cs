namespace Universal.ViewModels;

/// <summary>
/// Created by AgeVerifyStageOne before it retries the Talrizo check with the alternate identity data; holds nothing yet.
/// </summary>
public class AgeVerifyAlternateVM : BaseVM
{
    protected override Task<bool> _LoadData() => Task.FromResult(false);
}
