using Microsoft.Maui.Controls;
using LansaVo.IconFonts.Meta;

namespace LansaVo.Components
{
    /// <summary>
    /// A tappable icon: a FontAwesome glyph in a Label, padded by the ContentView.
    /// </summary>
    public class IconButton : ContentView
    {
        /// <summary>
        /// The text is drawn in the FontAwesome family, so callers set it to a glyph code point of
        /// that font, along with size and colour.
        /// </summary>
        public readonly Label Label;

        public IconButton()
        {
            Content = Label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontAwesome.FontFamily
            };
        }
    }
}
