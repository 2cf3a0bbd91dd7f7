// Stand-in for the CommunityToolkit.Maui behaviors the XAML uses (CommunityToolkit.Maui.Behaviors).
// EmailValidationBehavior validates the entry's text as an e-mail address and gives the entry ValidStyle or
// InvalidStyle; StatusBarBehavior holds its values.
using System.ComponentModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Behaviors
{
    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        ValidateOnAttaching = 1,
        ValidateOnFocusing = 2,
        ValidateOnUnfocusing = 4,
        ValidateOnValueChanged = 8,
        ForceMakeValidWhenFocused = 16,
    }

    public class EmailValidationBehavior : Behavior<VisualElement>
    {
        static readonly Regex EmailPattern = new(@"^[\w.+\-]+@[\w\-]+(\.[\w\-]{2,})+$", RegexOptions.CultureInvariant);

        VisualElement _view;

        /// <summary>
        /// Only ValidateOnAttaching and ValidateOnValueChanged act here; the toolkit also validates
        /// on focus and unfocus when those flags are set.
        /// </summary>
        public ValidationFlags Flags { get => Get(ValidationFlags.ValidateOnAttaching | ValidationFlags.ValidateOnValueChanged); set => Set(value); }
        public Style ValidStyle { get => Get<Style>(); set => Set(value); }
        public Style InvalidStyle { get => Get<Style>(); set => Set(value); }
        public bool IsValid { get => Get<bool>(); private set => Set(value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            bindable.PropertyChanged += OnViewPropertyChanged;
            if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching))
                Validate();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.PropertyChanged -= OnViewPropertyChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InputView.Text) && Flags.HasFlag(ValidationFlags.ValidateOnValueChanged))
                Validate();
        }

        void Validate()
        {
            IsValid = EmailPattern.IsMatch((_view as InputView)?.Text ?? "");
            if (ValidStyle != null || InvalidStyle != null)
                _view.Style = IsValid ? ValidStyle : InvalidStyle;
        }
    }

    /// <summary>
    /// This behavior only holds its values, unlike the toolkit's, which sets the platform status
    /// bar's colour and style.
    /// </summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public Color StatusBarColor { get => Get(Colors.Transparent); set => Set(value); }
        public StatusBarStyle StatusBarStyle { get => Get(StatusBarStyle.Default); set => Set(value); }
    }
}
