/*
 * A three-section footer bar. The left section holds a connection badge and two icon buttons, the
 * centre holds a version label sized to its content, and the right holds a request-queue badge.
 * Taps on the badges are forwarded through public handlers. One button runs App.SimulateScan and
 * the other advances Preferences.ThemeName to the next theme, wrapping round. Eight quick taps on
 * the version label turn on developer mode and, on the login form only, let the user enter and
 * persist a new server address.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LansaVo.Interfaces;
using LansaVo.Forms;

namespace LansaVo.Components
{
    public class FooterBar : ActionBar, IStyleable
    {
        private readonly Label _label;
        public readonly ConnectionBadge ConnectionBadge;
        public readonly RequestQueueBadge RequestQueueBadge;
        public readonly IconButton SimulateScanIconButton;
        public readonly IconButton CycleThemeIconButton;
        /// <summary>
        /// Counts version-label taps in the current run, and records the time of the last tap in
        /// milliseconds, to detect a fast series of taps.
        /// </summary>
        private uint _labelTaps;
        private long _lastTapTime;

        public EventHandler ConnectionBadgeTapped;
        public EventHandler RequestQueueBadgeTapped;

        public FooterBar()
        {
            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        (ConnectionBadge = new ConnectionBadge
                        {
                            FontSize = 16,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Padding = new Thickness(5, 5, 5, 5),
                        }),
                        (SimulateScanIconButton = new IconButton
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Padding = new Thickness(0, 5, 5, 5),
                            Label =
                            {
                                FontSize = 16,
                                Text = "\uF02A",
                                FontFamily = IconFonts.Meta.FontAwesome.FontFamily,
                            }
                        }),
                        (CycleThemeIconButton = new IconButton
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Padding = new Thickness(0, 5, 5, 5),
                            Label =
                            {
                                FontSize = 16,
                                Text = "\uF03E",
                                FontFamily = IconFonts.Meta.FontAwesome.FontFamily,
                            },
                        }),
                    },
                },
            });

            ConnectionBadge.GestureRecognizers.OnTap(() =>
            {
                // The sender is the footer bar and the event args are null.
                ConnectionBadgeTapped?.Invoke(this, null);
            });

            SimulateScanIconButton.GestureRecognizers.OnTap(async () =>
            {
                await App.SimulateScan();
            });

            CycleThemeIconButton.GestureRecognizers.OnTap(() =>
            {
                var themeName = Styles.CurrentThemeName;
                // If the current name is not found, FindIndex returns -1 and the +1 gives 0, the
                // first theme. With three themes and the current one at index 2, the result is 3,
                // which wraps to 0.
                var themeIndex = Styles.Themes.FindIndex((theme) => theme.Name == themeName) + 1;
                if (themeIndex >= Styles.Themes.Count)
                {
                    themeIndex = 0;
                }

                themeName = Styles.Themes[themeIndex].Name;

                // Only the preference is written here. This handler does not apply the theme
                // itself.
                Preferences.ThemeName = themeName;
            });

            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Auto,
                View = (_label = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "Version 1 - http://app.example",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                }),
                Tapped = HandleVersionSectionTapped,
            });

            Sections.Add(new FormHeaderSection
            {
                GridLength = GridLength.Star,
                View = (RequestQueueBadge = new RequestQueueBadge
                {
                    FontSize = 22,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(15, 5, 5, 5),
                }),
                Tapped = (object o, EventArgs e) =>
                {
                    // The original sender and args are passed on unchanged.
                    RequestQueueBadgeTapped?.Invoke(o, e);
                },
            });

            UpdateVersionLabelText();

            Styles.RegisterStylable(this);
        }

        private async void HandleVersionSectionTapped(object sender, EventArgs e)
        {
            // Handle eight successive taps, each within five seconds of the last
            const uint taps = 8;

            var now = Utils.NowMilliseconds();

            // A gap of more than 5000 ms restarts the count, so that tap becomes the first of a
            // new run. For example, taps at 0, 2 s and 8 s leave the count at 1 after the third
            // tap.
            if (now - _lastTapTime > 5000)
            {
                _labelTaps = 0;
            }
            ++_labelTaps;

            _lastTapTime = now;

            if (_labelTaps < taps)
                return;

            // The count is reset before the checks below, so a refused or cancelled attempt needs
            // another eight taps.
            _labelTaps = 0;

            if (!(App.CurrentForm is LoginForm))
            {
                await App.DisplayAlert("Error", "You can only change the server from the login screen.", "OK");
                return;
            }

            // Enable simulator button
            Preferences.IsDeveloperMode = true;
            // Developer mode and the scan button are switched on before the dialog, so cancelling
            // or entering an invalid address still leaves them on.
            SimulateScanIconButton.IsVisible = true;

            var serverAddress = await App.DisplayEntryDialog("Enter Server Address", "ACCEPT", "CANCEL", Api.ServerAddress, Microsoft.Maui.Keyboard.Url);

            // A null result means the dialog was cancelled, and the address is left unchanged.
            if (serverAddress == null)
                return;

            // Only absolute URIs are accepted. A relative string or a bare host name without a
            // scheme is rejected.
            if (!Uri.IsWellFormedUriString(serverAddress, UriKind.Absolute))
            {
                await App.DisplayAlert("Invalid Server Address", "Please enter a valid server address.", "OK");
                return;
            }

            Api.ServerAddress = serverAddress;

            // The address is stored under a fixed key and flushed so that the write is committed.
            await App.CrossStorage.Secure.InsertObject("Api.ServerAddress", Api.ServerAddress);
            await App.CrossStorage.Secure.Flush();

            UpdateVersionLabelText();
        }

        /// <summary>
        /// Declared without override, so it hides ActionBar's method. Because the class lists
        /// IStyleable, calls through that interface reach this method.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            SimulateScanIconButton.Label.TextColor = theme.TextColor;
            CycleThemeIconButton.Label.TextColor = theme.TextColor;

            _label.TextColor = theme.TextColor;
            _label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        }

        private void UpdateVersionLabelText()
        {
            _label.Text = "Version " + App.Version;
            // The server address is shown next to the version only when the app is not pointed at
            // production.
            if (!Api.IsPointedAtProduction)
            {
                _label.Text += " - " + Api.ServerAddress;
            }
        }
    }
}
