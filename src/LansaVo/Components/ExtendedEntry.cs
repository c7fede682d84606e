/*
 * An entry that recolours itself from the theme and carries a bindable ShowKeyboard flag, which
 * defaults to true.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class ExtendedEntry : Entry, IStyleable
    {
        #region Public Properties

        public static readonly BindableProperty ShowKeyboardProperty =
            BindableProperty.Create("ShowKeyboard", typeof(bool), typeof(ExtendedEntry), true, BindingMode.TwoWay);

        public bool ShowKeyboard
        {
            get { return (bool)GetValue(ShowKeyboardProperty); }
            set { SetValue(ShowKeyboardProperty, value); }
        }

        #endregion

        #region Constructors

        public ExtendedEntry()
        {
            Styles.RegisterStylable(this);
        }

        #endregion

        #region  IStyleable

        public void RefreshStyles(Styles.Theme theme)
        {
            // Only iOS gets the themed background; on other platforms the platform's own
            // background is left as is.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS) {
                BackgroundColor = theme.PrimaryColor;
            }
            TextColor = theme.TextColor;
            // The placeholder is the theme text colour at half opacity.
            PlaceholderColor = Microsoft.Maui.Graphics.Color.FromRgba(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.5);
        }

        #endregion
    }
}
