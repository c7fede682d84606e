/*
 * Draws a rounded, bordered box from two nested Borders. The outer Border's background shows as
 * the border colour, and an inner sub-frame, inset by its margin, paints the fill and holds the
 * content. Because the inner frame is inset, a strip of the outer background shows around it as
 * the border. BackgroundColor, Content and Padding are redirected to the inner frame.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LansaVo.Components
{
    public class ExtendedFrame : Border
    {
        private Border _subFrame;

        /// <summary>
        /// Declared with new, so only a reference typed as ExtendedFrame reaches the inner frame.
        /// Setting BackgroundColor through a Border reference paints the outer frame, which is the
        /// border colour.
        /// </summary>
        public new Color BackgroundColor
        {
            get
            {
                return _subFrame.BackgroundColor;
            }
            set
            {
                _subFrame.BackgroundColor = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return base.BackgroundColor;
            }
            set
            {
                base.BackgroundColor = value;
            }
        }

        public double BorderThickness
        {
            get
            {
                // Returns only the left margin. The setter applies one value to all four sides, so
                // the sides stay equal as long as the margin is set only through this property.
                return _subFrame.Margin.Left;
            }
            set
            {
                _subFrame.Margin = value;
            }
        }

        public new View Content
        {
            get
            {
                return _subFrame.Content;
            }
            set
            {
                _subFrame.Content = value;
            }
        }

        public new Thickness Padding
        {
            get
            {
                return _subFrame.Padding;
            }
            set
            {
                _subFrame.Padding = value;
            }
        }

        public ExtendedFrame()
        {
            // Must be created first, because the Padding, BackgroundColor and BorderThickness
            // setters below all dereference _subFrame.
            _subFrame = new Border
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            base.Content = _subFrame;
            // These are the hiding properties, so padding and background go to the inner frame,
            // while BorderColor sets the outer background.
            Padding = 0;
            BackgroundColor = Colors.Transparent;
            BorderColor = Colors.Transparent;
            BorderThickness = 1;
            // With no stroke, the visible outline comes only from the outer background around the
            // inset inner frame.
            StrokeThickness = 0;
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10)
            };
            Margin = 0;
        }
    }
}
