/*
 * Builds a centered login column inside a scroll view: logo, email, password, remember-me, a
 * status label, a sign-in button and a retry/store button. Sign-in raises Login with the values as
 * typed. UpdateVersionUI switches the screen between the login inputs and a version message whose
 * button either reruns the version check or opens the platform store. Show prefills the email and
 * remember-me from secure storage.
 */
namespace LansaVo.Forms;

using LansaVo.Components;
using LansaVo.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using _Maui = Microsoft.Maui.Controls;
using _Maui2 = Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;

public sealed class LoginForm : Form, IStyleable
{
    public EventHandler<LoginEventArgs> Login;

    private VersionCheckState _versionCheckState;

    private readonly Field<ExtendedEntry> _identifierField;
    private readonly Field<ExtendedEntry> _passwordField;
    private readonly Field<CheckBox> _rememberMeField;

    private readonly _Maui.Label _updateVersionUILabel;
    private readonly PaddingButton _signInButton;
    private readonly PaddingButton _updateVersionUIButton;

    public LoginForm()
    {
        var shortestDeviceLength = Utils.ShortestDeviceLength();

        // Column width is a fraction of the device's shortest side. On a large device with side
        // 800 it is 800 × 0.4 = 320, and with side 700 it is 700 × 0.6 = 420. On a device that is
        // not large, with side 400, it is 400 × 0.8 = 320.
        var VSL = new _Maui.StackLayout
        {
            WidthRequest = shortestDeviceLength * (Utils.IsLargeDevice() ? (shortestDeviceLength > 750 ? 0.4f : 0.6f) : 0.8f),
            Children =
            {
                new _Maui.Image
                {
                    Source = "logo.png",
                    HeightRequest = 175,
                    Margin = new Thickness(0, 20, 0, 20),
                    Aspect = Aspect.AspectFit
                }
            },
        };

        var bottomMargin = 5;

        _identifierField = new Field<ExtendedEntry>(VSL.Children, "Email", null, new ExtendedEntry
        {
            Keyboard = Keyboard.Email,
            HorizontalOptions = _Maui.LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 0, 0, bottomMargin)
        });
        _identifierField.HeaderComponent.Margin = new Thickness(0, 0, 0, bottomMargin);

        _passwordField = new Field<ExtendedEntry>(VSL.Children, "Password", null, new ExtendedEntry
        {
            IsPassword = true,
            HorizontalOptions = _Maui.LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 0, 0, bottomMargin)
        });
        _passwordField.HeaderComponent.Margin = new Thickness(0, 0, 0, bottomMargin);

        _rememberMeField = new Field<CheckBox>(VSL.Children, "Remember Me", null, new CheckBox
        {
            HorizontalOptions = _Maui.LayoutOptions.Start,
            Margin = new Thickness(4, _Maui.Device.RuntimePlatform == "Android" ? 4 : 0, 0, bottomMargin)
        });
        _rememberMeField.HeaderComponent.Margin = new Thickness(0, 0, 0, bottomMargin);

        _updateVersionUILabel = new _Maui.Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 20)
        };
        VSL.Children.Add(_updateVersionUILabel);

        _signInButton = ViewUtils.StandardButton("Login");
        _signInButton.Clicked += HandleSignInButtonClicked;
        VSL.Children.Add(_signInButton);

        _updateVersionUIButton = ViewUtils.StandardButton("Try Again");
        _updateVersionUIButton.HorizontalOptions = _Maui.LayoutOptions.Center;
        // Hidden until UpdateVersionUI reports a state other than UpdateToDate. Until then the
        // sign-in button stays visible.
        _updateVersionUIButton.IsVisible = false;
        _updateVersionUIButton.Clicked += HandleUpdateVersionUIButtonClicked;
        VSL.Children.Add(_updateVersionUIButton);

        Content = new _Maui.ScrollView
        {
            Padding = ViewUtils.StandardFormPadding(),
            Content = VSL
        };

        Styles.RegisterStylable(this);
    }

    /// <summary>
    /// Clears only the password; the email is left as entered.
    /// </summary>
    public void ClearFields()
    {
        _passwordField.UpdateEditable("");
    }

    void HandleSignInButtonClicked(object sender, EventArgs e)
    {
        // Passes the raw field contents with no trimming or validation. Nothing happens if no
        // handler is attached.
        Login?.Invoke(this, new LoginEventArgs
        {
            Identifier = _identifierField.EditableComponent.Text,
            Password = _passwordField.EditableComponent.Text,
            RememberMe = _rememberMeField.EditableComponent.IsToggled
        });
    }

    async void HandleUpdateVersionUIButtonClicked(object sender, EventArgs e)
    {
        // After a failed version check, this button retries the check rather than opening a store.
        if (_versionCheckState == VersionCheckState.FailedToCheck)
        {
            await App.CheckAppVersion();
            return;
        }

        // On platforms other than Android and iOS, uri stays null and the tap does nothing. Any
        // exception from opening the store becomes an alert instead.
        try
        {
            var platform = DeviceInfo.Platform;
            Uri uri = null;

            if (platform == DevicePlatform.Android)
            {
                uri = new Uri("https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID");
            }
            else if (platform == DevicePlatform.iOS)
            {
                uri = new Uri("itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID");
            }

            if (uri != null)
            {
                await Launcher.OpenAsync(uri);
            }
        }
        catch
        {
            // Any platform other than Android is reported as the App Store.
            var errorMessage = DeviceInfo.Platform == DevicePlatform.Android ? "Failed To Open Play Store" : "Failed To Open App Store";
            await App.DisplayAlert("Error", errorMessage, "OK");
        }
    }

    public void RefreshStyles(Styles.Theme theme)
    {
        _updateVersionUILabel.FontSize = Styles.HeaderFontSize(typeof(_Maui.Label));
        _updateVersionUILabel.TextColor = theme.TextColor;
    }

    /// <summary>
    /// Only UpdateToDate counts as verified. In that state the inputs and sign-in button show and
    /// the message and its button hide; every other state does the reverse.
    /// </summary>
    public void UpdateVersionUI(VersionCheckState state, string message = "")
    {
        _versionCheckState = state;
        var verified = state == VersionCheckState.UpdateToDate;

        _identifierField.SetMode(false, verified);
        _passwordField.SetMode(false, verified);
        _rememberMeField.SetMode(false, verified);
        _signInButton.IsVisible = verified;

        var appStoreName = DeviceInfo.Platform == DevicePlatform.Android ? "Play Store" : "App Store";

        _updateVersionUILabel.IsVisible = !verified;
        _updateVersionUILabel.Text = message;
        _updateVersionUIButton.IsVisible = !verified;
        // NeedsUpdate labels the button "Open Play Store" or "Open App Store"; None and
        // FailedToCheck label it "Try Again".
        _updateVersionUIButton.Label.Text = state == VersionCheckState.NeedsUpdate ? $"Open {appStoreName}" : "Try Again";
    }

    /// <summary>
    /// When nothing is stored, the defaults apply: an empty email and an unticked remember-me.
    /// </summary>
    public override async Task Show()
    {
        var identifier = await App.CrossStorage.Secure.GetObject("LoginForm.Identifier", () => "");
        var rememberMe = await App.CrossStorage.Secure.GetObject("LoginForm.RememberMe", () => false);

        _identifierField.EditableComponent.Text = identifier;
        _rememberMeField.EditableComponent.IsToggled = rememberMe;
    }

    public enum VersionCheckState
    {
        None = 0,
        FailedToCheck = 1,
        NeedsUpdate = 2,
        UpdateToDate = 3
    }

    public class LoginEventArgs : EventArgs
    {
        public string Identifier;
        public string Password;
        public bool RememberMe;
    }
}
