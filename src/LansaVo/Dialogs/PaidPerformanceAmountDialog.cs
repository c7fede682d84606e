/*
 * Prompts for a commission amount for a QualityOrderWorkflowJob and writes it back into the job on
 * confirmation. The text is parsed to a four-decimal fixed-point long through Fixed.Scale. Every
 * text change rechecks it and shows or hides an error box, and the positive hook refuses to close
 * while the amount is invalid. The positive Result's Value is the same job object passed to Show,
 * now holding the new requestedCommission; cancelling never writes to it.
 */
using LansaVo.Components;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using Styles = LansaVo.Styles;

namespace LansaVo.Dialogs
{
    public class PaidPerformanceAmountDialog : Dialog
    {
        /// <summary>
        /// The job being edited; Show sets it, and the positive hook and GetValue read it.
        /// </summary>
        private QualityOrderWorkflowJob _qualityOrderWorkflowJob;

        private readonly ExtendedEntry _inputEntry;
        private readonly BoxedLabel _errorBoxedLabel;
        private readonly StackLayout _stackLayout;

        public PaidPerformanceAmountDialog()
        {
            _stackLayout = new StackLayout()
            {
                Spacing = 10,
                Children =
                {
                    (_inputEntry = new ExtendedEntry()
                    {
                        Keyboard = Keyboard.Numeric,
                        HorizontalTextAlignment = TextAlignment.End
                    }),
                    (_errorBoxedLabel = new BoxedLabel()
                    {
                        IsVisible = false
                    })
                }
            };
            Content = _stackLayout;
            _inputEntry.TextChanged += (s, e) =>
            {
                // Unparseable text and negative amounts each show their own message; blank text
                // counts as 0 and hides the box.
                var amount = GetAmount();
                if (amount is null)
                {
                    _errorBoxedLabel.Label.Text = "Please enter a valid number.";
                    _errorBoxedLabel.IsVisible = true;
                    return;
                }
                else if (amount < 0)
                {
                    _errorBoxedLabel.Label.Text = "Amount must be positive.";
                    _errorBoxedLabel.IsVisible = true;
                    return;
                }
                _errorBoxedLabel.IsVisible = false;
            };
            Styles.RegisterStylable(this);
        }

        /// <summary>
        /// Parses with double.Parse in the current culture and then scales, so "2.5" gives 25000.
        /// Null, empty or whitespace text, which the parse rejects, yields 0; any other failure
        /// yields null.
        /// </summary>
        private long? GetAmount()
        {
            var text = _inputEntry.Text;
            long scaled;
            try
            {
                scaled = Fixed.Scale(double.Parse(text));
            }
            catch
            {
                if (string.IsNullOrWhiteSpace(text)) return 0;
                return null;
            }

            return scaled;
        }

        protected override void Closing() {
            base.Closing();
            _inputEntry.Unfocus();
        }

        protected override object GetValue() => _qualityOrderWorkflowJob;
        /// <summary>
        /// The base flow runs this before GetValue, so the job already carries the new commission
        /// when it becomes the Result's Value. Invalid input refocuses the entry and returns true,
        /// which keeps the dialog open.
        /// </summary>
        protected override bool ReturningPositiveResult()
        {
            base.ReturningPositiveResult();

            var amount = GetAmount();
            if (amount is null || amount < 0)
            {
                _inputEntry.Focus();
                return true;
            }
            _qualityOrderWorkflowJob.requestedCommission = amount.Value;
            return false;
        }
        public async Task<Result> Show(QualityOrderWorkflowJob qualityOrderWorkflowJob)
        {
            _errorBoxedLabel.IsVisible = false;
            _qualityOrderWorkflowJob = qualityOrderWorkflowJob;
            // Prefills the entry with the current commission in display form, so 12500 shows as
            // 1.25; setting the text re-runs the validation handler whenever the text changes.
            _inputEntry.Text = Fixed.Unscale(_qualityOrderWorkflowJob.requestedCommission).ToString();
            if (Preferences.IsDeveloperMode)
            {
                _inputEntry.Focus();
            }

            return await base.Show("Enter Commission Amount",  "CANCEL", "CONTINUE");
        }
        /// <summary>
        /// The error text is red regardless of theme; iOS adds a bottom margin and fills the entry
        /// with the primary colour.
        /// </summary>
        public override void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            _inputEntry.TextColor = theme.TextColor;
            _errorBoxedLabel.Label.TextColor = Colors.Red;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                _stackLayout.Margin = 0;
            }
            else if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _stackLayout.Margin = new Thickness(0, 0, 0, Utils.IsLargeDevice() ? 20 : 10);
                _inputEntry.BackgroundColor = theme.PrimaryColor;
            }
        }
    }
}
