/*
 * Builds the details view model for one card club by copying the club's fields in the constructor.
 * It formats the expiration text, and converts the image source to a URI-based image when it
 * parses as an absolute URI. It then fills one progress flag per needed item. Loading data does no
 * work and returns false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;
using Universal.Models;

namespace Universal.ViewModels;
public partial class ClubDetailsContentVM : BaseVM
{
    public ClubDetailsContentVM(CardClub club)
    {
        BaseDeal = club;
        Title = club.Title;
        Description = club.Description;
        Subtext = club.Subtext;
        CurrentItems = club.CurrentItems;
        // A null or DateTime.MinValue date counts as having no expiration.
        ExpirationDate =
            club.ExpirationDate == null || club.ExpirationDate == DateTime.MinValue
            ? "No expiration date" : $"Expires: {club.ExpirationDate:MM/dd/yyyy} CST";
        // Writing the backing field skips the change notification during construction.
        _isFavorite = club.IsFavorite;
        ItemsNeeded = club.ItemsNeeded;
        bool isImageSourceUri = Uri.TryCreate(club.ImageSource, UriKind.Absolute, out Uri? imageSourceUri);
        ImageSource = isImageSourceUri ? ImageSource.FromUri(new Uri(club.ImageSource)) : club.ImageSource;

        PopulateProgressArray();
    }

    [ObservableProperty]
    bool[] _progressBar;

    [ObservableProperty]
    bool _isFavorite;


    public BaseDeal BaseDeal { get; private set; }
    public int CurrentItems { get; set; }
    public int ItemsNeeded { get; set; }
    /// <summary>
    /// Example: ItemsNeeded 8 gives (12 - 8) * 2 = 8.
    /// </summary>
    public int ItemSpacing => (12 - ItemsNeeded) * 2;
    public ImageSource ImageSource { get; set; }

    public string Title { get; set; }
    public string Description { get; set; }
    public string Subtext { get; set; }
    public string ExpirationDate { get; set; }

    public bool HasDescription => !string.IsNullOrEmpty(Description);



    protected override async Task<bool> _LoadData()
    {

        return false;
    }

    private void PopulateProgressArray()
    {
        ProgressBar = new bool[ItemsNeeded];

        for (int i = 0; i < ItemsNeeded; i++)
        {
            // Example: ItemsNeeded 5 and CurrentItems 2 give [true, true, false, false, false].
            ProgressBar[i] = i < CurrentItems;
        }
    }




}
