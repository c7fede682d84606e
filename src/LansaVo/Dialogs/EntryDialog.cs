/*
 * Turns Dialog into a single-line text prompt whose positive Result carries the entry's text.
 */
using LansaVo.Components;
using LansaVo.Interfaces;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using Styles = LansaVo.Styles;

namespace LansaVo.Dialogs
{
    public class EntryDialog : Dialog
    {
        private readonly ExtendedEntry _inputEntry;

        public EntryDialog()
        {
            _inputEntry = new ExtendedEntry();
            // Pressing return in the entry submits as if the positive button had been tapped.
            _inputEntry.Completed += (sender, args) => ReturnPositiveResult();

            Content = _inputEntry;

            Styles.RegisterStylable(this);
        }

        /// <summary>
        /// Unfocuses the entry as the dialog closes, after the base method clears CurrentDialog.
        /// </summary>
        protected override void Closing() {
            base.Closing();
            _inputEntry.Unfocus();
        }

        protected override object GetValue() => _inputEntry.Text;
        /// <summary>
        /// Takes positive before negative, unlike the base Show, and puts them back in base order
        /// when forwarding. The keyboard falls back to Keyboard.Default, and focus is set
        /// automatically only in developer mode.
        /// </summary>
        public async Task<Result> Show(string title, string positive, string negative, string defaultValue = "", Keyboard keyboard = null)
        {
            _inputEntry.Keyboard = keyboard ?? Keyboard.Default;
            _inputEntry.Text = defaultValue;
            if (Preferences.IsDeveloperMode)
            {
                _inputEntry.Focus();
            }
            return await base.Show(title, negative, positive);
        }
        public override void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            _inputEntry.TextColor = theme.TextColor;
            // iOS adds a bottom margin and fills the entry with the primary colour; Android keeps
            // no margin.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                _inputEntry.Margin = 0;
            }
            else if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _inputEntry.Margin = new Thickness(0, 0, 0, Utils.IsLargeDevice() ? 20 : 10);
                _inputEntry.BackgroundColor = theme.PrimaryColor;
            }
        }
    }
}
