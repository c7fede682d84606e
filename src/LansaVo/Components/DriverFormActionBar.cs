/*
 * An action bar with a route label filling the width and a fixed-width Refresh label at the right.
 * Tapping the Refresh area raises RefreshLabelTapped with this bar as sender. Styling uses the
 * secondary theme colour instead of the base bar's primary one.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class DriverFormActionBar : ActionBar, IStyleable
    {
        #region Fields

        public readonly Label RouteLabel;
        readonly Label _refreshLabel;

        #endregion

        #region Constructors

        public DriverFormActionBar()
        {
            RouteLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10, 0, 10)
            };

            _refreshLabel = new Label
            {
                Text = "Refresh",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            Sections.Add(new FormHeaderSection       // Text box
            {
                GridLength = GridLength.Star,
                View = RouteLabel
            });

            // The padding sits on the wrapping ContentView, and that wrapper is the section's
            // view, so taps on the padding also count as Refresh taps.
            Sections.Add(new FormHeaderSection         // Refresh
            {
                GridLength = GridLength.Auto,
                View = new ContentView                  // ContentView to provide height padding
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    Content = _refreshLabel
                },
                Tapped = (object o, EventArgs e) =>
                {
                    RefreshLabelTapped?.Invoke(this, new EventArgs());
                }
            });

            Styles.RegisterStylable(this);
        }

        public EventHandler RefreshLabelTapped;

        #endregion

        #region Methods

        public void Clear()
        {
            RouteLabel.Text = "";
        }

        #endregion

        #region  IStyleable

        /// <summary>
        /// This hides rather than overrides the base method. Because the class lists IStyleable
        /// again, calls made through that interface still reach this version, which runs the base
        /// first and then replaces its background with the secondary colour.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            BackgroundColor = theme.SecondaryColor;
            RouteLabel.TextColor = theme.TextColor;
            _refreshLabel.TextColor = theme.TextColor;
            RouteLabel.FontSize = Styles.HeaderFontSize(typeof(Label));
            _refreshLabel.FontSize = Styles.ContentFontSize(typeof(Label));
        }

        #endregion
    }
}
