/*
 * The top bar of a form. A star-sized section stacks a primary title over an optional subtitle,
 * and an auto-sized "Menu" section raises ShowGlobalMenu when tapped. RebuildLayout wraps the base
 * grid in a vertical stack with a horizontal separator underneath. SetSecondaryLabelText rebuilds
 * the title stack and realigns it depending on whether a subtitle is given.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LansaVo.Interfaces;
using LansaVo.IconFonts.Meta;
using Microsoft.Maui.Controls.Shapes;
using LansaVo.Forms;

namespace LansaVo.Components
{
    public class HeaderBar : ActionBar, IStyleable
    {
        private readonly Label _primaryLabel, _secondaryLabel;
        private readonly StackLayout _stackLayout;
        private readonly Label _menuLabel;
        private readonly ContentView _menuLabelContentView;
        private readonly Separator _separator;

        /// <summary>
        /// Declared with new, so only a HeaderBar reference also resizes the inner views. They get
        /// 5 less than the bar, matching the separator's thickness of 5; for example, 60 gives 55.
        /// </summary>
        public new double HeightRequest
        {
            get => base.HeightRequest;
            set
            {
                base.HeightRequest = value;

                _stackLayout.HeightRequest = value - 5;
                _menuLabelContentView.HeightRequest = value - 5;
            }
        }

        public bool MenuVisible
        {
            get => _menuLabelContentView.IsVisible;
            set => _menuLabelContentView.IsVisible = value;
        }

        /// <summary>
        /// Declared with new, so it hides any ShowGlobalMenu member of ActionBar.
        /// </summary>
        public new EventHandler ShowGlobalMenu;

        public HeaderBar()
        {
            _primaryLabel = new Label
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                Text = "EZQC",
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
            };
            _secondaryLabel = new Label
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.StartAndExpand,
                Text = "",
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
            };
            _menuLabel = new Label
            {
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand,
                Text = "Menu"
            };
            _separator = new Separator
            {
                IsVertical = false,
                Thickness = 5,
            };

            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = (_stackLayout = new StackLayout
                {
                    Spacing = 0,
                })
            });

            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Auto,
                View = (_menuLabelContentView = new ContentView
                {
                    Padding = new Thickness(20, 0, 10, 0),
                    Content = _menuLabel
                }),
                Tapped = HandleSectionTapped
            });

            Styles.RegisterStylable(this);

            // Until this call the title stack is empty. It fills the stack with the primary label
            // alone.
            SetSecondaryLabelText(null);
        }

        private async void HandleSectionTapped(object sender, EventArgs e)
        {
            ShowGlobalMenu?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The base rebuild runs first to produce _grid, which is then put above the separator. The
        /// bar's Content is replaced by the new stack.
        /// </summary>
        protected override void RebuildLayout()
        {
            base.RebuildLayout();

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };

            stackLayout.Children.Add(_grid);
            stackLayout.Children.Add(_separator);

            Content = stackLayout;
        }

        /// <summary>
        /// Declared without override, so it hides ActionBar's method. Because the class lists
        /// IStyleable, interface calls reach this method.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            _primaryLabel.TextColor = theme.TextColor;
            _primaryLabel.FontSize = Styles.HeaderFontSize(typeof(Microsoft.Maui.Controls.Label));

            _secondaryLabel.TextColor = theme.TextColor;
            _secondaryLabel.FontSize = Styles.SmallContentFontSize(typeof(Microsoft.Maui.Controls.Label));

            _menuLabel.TextColor = theme.TextColor;
            _menuLabel.FontSize = Styles.HeaderFontSize(typeof(Microsoft.Maui.Controls.Label));

            _separator.BackgroundColor = theme.SecondaryColor;
        }

        /// <summary>
        /// A null or whitespace-only text centres the primary label alone with a left margin of 10.
        /// Any other text pins the primary label to the bottom and the subtitle to the top, so the
        /// pair sits together, and uses a margin of 7.
        /// </summary>
        public void SetSecondaryLabelText(string text)
        {
            var empty = string.IsNullOrWhiteSpace(text);

            _primaryLabel.VerticalOptions = empty ? Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand : Microsoft.Maui.Controls.LayoutOptions.EndAndExpand;
            _secondaryLabel.VerticalOptions = empty ? Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand : Microsoft.Maui.Controls.LayoutOptions.StartAndExpand;
            _secondaryLabel.Text = empty ? "" : text;

            _stackLayout.Margin = new Thickness(empty ? 10 : 7, 0, 0, 0);

            // Clearing before re-adding keeps the order as primary then secondary, and stops
            // repeated calls from adding a label twice.
            _stackLayout.Children.Clear();
            _stackLayout.Children.Add(_primaryLabel);
            if (!empty)
            {
                _stackLayout.Children.Add(_secondaryLabel);
            }
        }
    }
}
