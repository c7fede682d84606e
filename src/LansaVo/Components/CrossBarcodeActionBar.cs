/*
 * A one-section action bar that shows a message in caller-chosen background and text colours, and
 * forwards taps on the message to its own Tapped handler. The colours are kept in fields, so later
 * theme refreshes reapply them over the base bar's theme colour.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class CrossBarcodeActionBar : ActionBar
    {
        readonly Label _label;
        /// <summary>
        /// Both colours stay transparent until Show supplies real ones.
        /// </summary>
        Color _backgroundColor = Colors.Transparent;
        Color _textColor = Colors.Transparent;

        public CrossBarcodeActionBar()
        {
            _label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 10, 0, 10)
            };

            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = new ContentView
                {
                    Content = _label
                },
                Tapped = (object o, EventArgs e) =>
                {
                    Tapped?.Invoke(o, e);
                }
            });

            IsClippedToBounds = true;

            Styles.RegisterStylable(this);
        }

        public EventHandler Tapped;

        public void Show(string text, Color backgroundColor, Color textColor)
        {
            IsVisible = true;
            _backgroundColor = backgroundColor;
            _textColor = textColor;
            // The colours must be stored before this refresh, because RefreshStyles reads these
            // fields.
            Styles.RefreshStyle(this);
            _label.Text = text;
        }

        public void Hide()
        {
            // Only hides the bar. The last colours are kept and reused by the next refresh.
            IsVisible = false;
        }

        public override void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);
            BackgroundColor = _backgroundColor;
            _label.TextColor = _textColor;
        }
    }
}
