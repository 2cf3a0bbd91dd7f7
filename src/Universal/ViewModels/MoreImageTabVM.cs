namespace Universal.ViewModels;

/// <summary>
/// One tile of the More page.
/// </summary>
public class MoreImageTabVM
{
    public string DisplayText { get; set; }

    public string ImageSource { get; set; }

    /// <summary>
    /// 0 places the tile in the front list; a positive value is its place among the side tiles.
    /// </summary>
    public int SortOrder { get; set; }

    public Func<Task> ClickAction { get; set; }
}
