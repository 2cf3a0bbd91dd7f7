using Universal.ViewModels;

namespace Universal.Pages.ContentViews;

// DealDetails' view of a queued deal (a redeemed reward waiting in the wallet); it shows the same
// DealDetailsContentVM as DealDetailsContentView.
public partial class QueuedDealDetailsContentView : ContentView
{
    public QueuedDealDetailsContentView()
    {
        InitializeComponent();
    }

    public DealDetailsContentVM DealDetailsVM { get; private set; }

    public void SetDealDetailsVM(DealDetailsContentVM vm)
    {
        BindingContext = DealDetailsVM = vm;
    }
}
