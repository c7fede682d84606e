/*
 * An action bar that pairs a numeric text entry with a bold action label. Pressing return in the
 * entry, or tapping either section, raises Submitted with the entry's current text; typing alone
 * raises nothing. Margins differ between Android and iOS, and theme refreshes recolour the bar and
 * label.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class EntryActionBar : ActionBar, IStyleable
    {
        #region Fields

        public readonly ExtendedEntry Entry;
        public readonly Label Label;

        #endregion

        #region Public Methods

        /// <summary>
        /// Text is read from the entry at the moment of submission, so it may be empty.
        /// </summary>
        public class SubmittedEventArgs : EventArgs
        {
            public string Text;
        }

        public EventHandler<SubmittedEventArgs> Submitted;

        #endregion

        #region Constructors

        public EntryActionBar()
        {
            Entry = new ExtendedEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Enter search text...",
                Keyboard = Keyboard.Numeric
            };

            Entry.Completed += (sender, args) =>
            {
                Submitted?.Invoke(this, new SubmittedEventArgs { Text = Entry.Text });
            };

            Label = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };

            // Platforms other than Android and iOS keep the default margins.
            if (DeviceInfo.Platform == DevicePlatform.Android) {

                Entry.Margin = new Thickness(2, 0, 0, 0);
                Label.Margin = new Thickness(5, 10, 10, 10);
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS) {

                Entry.Margin = new Thickness(10, 10, 0, 10);
                Label.Margin = new Thickness(10, 10, 10, 10);
            }

            // The entry's own section also submits on tap, so tapping the entry raises Submitted
            // with whatever has been typed.
            Sections.Add(new FormHeaderSection   // Text box
            {
                GridLength = GridLength.Star,
                View = Entry,
                Tapped = HandleActionLabelTapped
            });

            Sections.Add(new FormHeaderSection   // Done
            {
                GridLength = GridLength.Auto,
                View = new ContentView // ContentView to provide height padding
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = Label
                },
                Tapped = HandleActionLabelTapped
            });

            Styles.RegisterStylable(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears only the action label; the typed entry text is kept.
        /// </summary>
        public void Clear()
        {
            Label.Text = "";
        }

        void HandleActionLabelTapped(object sender, EventArgs eventArgs)
        {
            Submitted?.Invoke(this, new SubmittedEventArgs { Text = Entry.Text });
        }

        #endregion

        #region  IStyleable

        /// <summary>
        /// Reached through IStyleable because the class lists that interface again. It runs the
        /// base bar styling first, then swaps in the secondary colour.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);
            BackgroundColor = theme.SecondaryColor;
            Label.TextColor = theme.TextColor;
            Label.FontSize = Styles.ContentFontSize(typeof(Label));
        }

        #endregion
    }
}
