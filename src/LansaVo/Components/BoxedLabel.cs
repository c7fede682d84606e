/*
 * Wraps a single label in a content view whose background is a caller-chosen colour that survives
 * theme refreshes. The label's text colour and header font size follow the theme.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class BoxedLabel : ContentView, IStyleable
    {
        #region Fields

        public object Data;
        public readonly Label Label;
        /// <summary>
        /// Backing store for ForcedBackgroundColor. Setting this field directly skips the immediate
        /// background update that the property setter performs.
        /// </summary>
        public Color _forcedBackgroundColor;

        #endregion

        #region Constructors

        public BoxedLabel()
        {
            // This runs before the label exists, which works because the setter touches only this
            // view's own background.
            ForcedBackgroundColor = Colors.Transparent;

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    (Label = new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    })
                }
            };

            Content = stackLayout;

            Styles.RegisterStylable(this);
        }

        public BoxedLabel(string text)
            : this()
        {
            Label.Text = text;
        }

        #endregion

        #region Properties

        public Color ForcedBackgroundColor
        {
            get { return _forcedBackgroundColor; }
            set
            {
                _forcedBackgroundColor = value;
                BackgroundColor = value;
            }
        }

        #endregion

        #region  IStyleable

        public void RefreshStyles(Styles.Theme theme)
        {
            // Re-applies the forced colour rather than a theme colour, so a background set through
            // ForcedBackgroundColor is not overwritten on a theme change. The label stays
            // transparent so that colour shows through.
            BackgroundColor = ForcedBackgroundColor;
            Label.BackgroundColor = Colors.Transparent;
            Label.TextColor = theme.TextColor;
            Label.FontSize = Styles.HeaderFontSize(typeof(Label));
        }

        #endregion
    }
}
