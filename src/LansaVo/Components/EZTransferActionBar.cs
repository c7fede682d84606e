/*
 * A full-width action bar with one star-sized section that holds a single left-aligned label,
 * which starts empty. Tapping the section re-raises the bar's own Tapped event. Styling takes the
 * background from the theme's EZTransferActionBar colour and makes the text white.
 */
using LansaVo.Interfaces;
using LansaVo.IconFonts.Meta;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;

namespace LansaVo.Components
{
    public class EZTransferActionBar : ActionBar
    {
        public readonly Label Label;

        /// <summary>
        /// Declared with new, so it hides any Tapped member of ActionBar. Code that holds this
        /// object as an ActionBar reaches the base member, not this field.
        /// </summary>
        public new EventHandler Tapped;

        public EZTransferActionBar()
        {
            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = new Microsoft.Maui.Controls.ContentView
                {
                    HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
                    VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
                    Content =Label = new Label
                    {
                        Margin = new Thickness(10, 10, 0, 10),
                        HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                        VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
                        Text = ""                        
                    }                   
                },
                Tapped = (object sender, EventArgs e) =>
                {
                    // The sender is the bar, not the section. With no subscribers the
                    // null-conditional call does nothing.
                    Tapped?.Invoke(this, new EventArgs());
                }
            });

            // Runs after Label is assigned, since RefreshStyles dereferences Label.
            Styles.RegisterStylable(this);
        }

        public override void RefreshStyles(Styles.Theme theme)
        {
            // The base runs first so that the background set below replaces whatever the base
            // applied.
            base.RefreshStyles(theme);

            BackgroundColor = theme.EZTransferActionBar;

            Label.TextColor = Colors.White;
            Label.FontSize = Styles.ContentFontSize(typeof(Label));

        }
    }
}
