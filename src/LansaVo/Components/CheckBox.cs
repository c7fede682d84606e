/*
 * A tappable box that shows an icon-font glyph when toggled and hides it when not, exposing the
 * state as a two-way bindable IsToggled. Taps on the box itself, or on any view passed to
 * AddToggler, flip the value. A property-change handler keeps the glyph's opacity and the dimmed
 * disabled look in step, and theme refreshes recolour the box and glyph.
 */
using System.ComponentModel;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using LansaVo.Interfaces;
using LansaVo.IconFonts.Meta;

namespace LansaVo.Components
{
    public class CheckBox : Frame, IStyleable
    {
        /// <summary>
        /// Defaults to false and binds two-way, so a toggle made by a tap flows back to a bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create("IsToggled", typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        #region Fields
        readonly Label _label;
        ContentView _contentView;

        #endregion

        #region Constructor

        public CheckBox()
        {
            // Remove the frame default styling
            this.HasShadow = false;
            this.CornerRadius = 1;
            this.Padding = 0;
            this.IsClippedToBounds = true;
            this.HorizontalOptions = LayoutOptions.Start;
            this.VerticalOptions = LayoutOptions.Start;

            _label = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Text = "\uf00c"
            };
            _label.FontFamily = FontAwesome.FontFamily;

            // Define a tap event to perform the box toggle
            GestureRecognizers.OnTap(() =>
            {
                // This tap flips the state without checking IsEnabled, unlike the taps added
                // through AddToggler.
                IsToggled = !IsToggled;
            });

            Content = _contentView = new ContentView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Content = _label,
                Padding = 5
            };

            // Sets the glyph's initial opacity to 0 before the change handler below is attached.
            IsToggled = false;

            PropertyChanged += HandlePropertyChanged;

            Styles.RegisterStylable(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needed alongside the IsToggled setter, because bindings and SetValue calls change the
        /// property without going through that setter. Opacity 0.5 marks the whole box as disabled.
        /// </summary>
        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsEnabledProperty.PropertyName)
            {
                Opacity = (IsEnabled ? 1.0 : 0.5);
            }
            else if (e.PropertyName == IsToggledProperty.PropertyName)
            {
                _label.Opacity = (IsToggled ? 1 : 0);
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Lets another view, such as a caption beside the box, toggle it. These taps are ignored
        /// while the box is disabled.
        /// </summary>
        public void AddToggler(View view)
        {
            view.GestureRecognizers.OnTap(() =>
            {
                if (!IsEnabled)
                    return;

                IsToggled = !IsToggled;
            });
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                this.SetValue(IsToggledProperty, value);

                _label.Opacity = (value ? 1 : 0);
            }
        }

        #endregion

        #region IStyleable

        /// <summary> Call RefreshStyle() on checkbox when a theme change occurs </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            _contentView.BackgroundColor = theme.PrimaryColor;

            _label.BackgroundColor = theme.PrimaryColor;
            _label.TextColor = theme.TextColor;
            _label.FontSize = Styles.HeaderFontSize(typeof(Label));
        }

        #endregion
    }
}
