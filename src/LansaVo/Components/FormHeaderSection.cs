/*
 * Describes one column of an action bar: its width rule, its view and a tap handler. Assigning the
 * view attaches a tap gesture that raises Tapped. Two factory methods build a fixed-width icon
 * section and a stretching title section.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;

namespace LansaVo.Components
{
    public class FormHeaderSection
    {
        #region Fields

        private View _view;

        #endregion

        #region Properties

        /// <summary> Event fired when the view or label within this section is tapped </summary>
        public EventHandler Tapped;

        /// <summary> The GridLength to use when rebuilding the layout of an ActionBar </summary>
        public GridLength GridLength;

        /// <summary> The actual section </summary>
        public View View
        {
            get { return _view; }
            set
            {
                _view = value;
                // The handler reads Tapped when the tap happens, so Tapped can be assigned after
                // View, as in object initializers. The sender is the section and the event args
                // are null. Each assignment adds another gesture to the new view.
                _view.GestureRecognizers.OnTap(() => { Tapped?.Invoke(this, null); });
            }
        }

        #endregion

        #region Static Creation Methods

        /// <summary>
        /// Auto width fits the glyph. Padding defaults to 10 on every side when none is given.
        /// </summary>
        public static FormHeaderSection CreateIconSection(string text, Thickness? padding = null)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = text,
                TextColor = Colors.White,
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.FontFamily = FontAwesome.FontFamily;

            return new FormHeaderSection
            {
                GridLength = GridLength.Auto,
                View = new ContentView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colors.Transparent,
                    Padding = padding ?? 10f,
                    Content = label
                }
            };
        }

        /// <summary>
        /// Star width lets the title take whatever room the icon sections leave. Text is centred
        /// vertically, and horizontal alignment defaults to centre.
        /// </summary>
        public static FormHeaderSection CreateTitleSection(string text, TextAlignment horizontalTextAlignment = TextAlignment.Center)
        {
            return new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = new ContentView
                {
                    BackgroundColor = Colors.Transparent,
                    Padding = 10f,
                    Content = new Label
                    {
                        Text = text,
                        TextColor = Colors.White,
                        FontSize = Utils.IsLargeDevice() ? Device.GetNamedSize(NamedSize.Large, typeof (Label)) : Device.GetNamedSize(NamedSize.Small, typeof (Label)),
                        HorizontalTextAlignment = horizontalTextAlignment,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }
            };
        }

        #endregion
    }
}
