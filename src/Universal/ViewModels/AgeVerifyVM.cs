using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Utilities;

namespace Universal.ViewModels;

/// <summary>
/// The identity form of the age-restricted offers (AgeVerifyStageOne) and the page the member goes to
/// once verified; passed from page to page through the verification steps.
/// </summary>
public partial class AgeVerifyVM : BaseVM
{
    [ObservableProperty] private string _firstName;
    [ObservableProperty] private string _lastName;
    [ObservableProperty] private string _address;
    [ObservableProperty] private string _city;
    [ObservableProperty] private string _state;
    [ObservableProperty] private string _zipCode;
    [ObservableProperty] private string _phoneNumber;
    [ObservableProperty] private string _email;
    [ObservableProperty] private string _sSN4;

    /// <summary>
    /// "MM/DD/YYYY" or "MMDDYYYY".
    /// </summary>
    [ObservableProperty] private string _birthDate;

    /// <summary>
    /// Route opened once the member is verified: "TobaccoOffers" or "TobaccoManufacturerDeals".
    /// </summary>
    public string DestinationPage { get; set; }

    public string AgeVerifyWording => LoadedData.AgeVerifyWording;

    public bool DisplayTobacco => LoadedData.EaivSettings.HasTobacco;

    public bool DisplayAlcohol => LoadedData.EaivSettings.HasAlcohol;

    /// <summary>
    /// Fills the form from the signed-in member's profile.
    /// </summary>
    public void PopulateFromCardMemberUser()
    {
        var user = _currentShell?.CardMemberUser;
        if (user is null)
            return;

        FirstName = user.FirstName;
        LastName = user.LastName;
        Address = user.Address1;
        City = user.City;
        State = user.State;
        ZipCode = user.Zip;
        PhoneNumber = user.PhoneNumber;
        Email = user.Email;
    }

    public void ClearFields()
    {
        FirstName = string.Empty;
        LastName = string.Empty;
        Address = string.Empty;
        City = string.Empty;
        State = string.Empty;
        ZipCode = string.Empty;
        PhoneNumber = string.Empty;
        Email = string.Empty;
        SSN4 = string.Empty;
        BirthDate = string.Empty;
    }

    protected override Task<bool> _LoadData() => Task.FromResult(true);
}
