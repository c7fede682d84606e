/*
 * Two modal dialogs built on the shared Dialog base: one shows a message with one or two buttons,
 * the other shows a spinner beside a message and runs a caller-supplied action when cancelled.
 * Each registers itself with Styles so RefreshStyles can recolor and resize its label from the
 * current theme, and each reports its label text as the dialog value.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace LansaVo.Dialogs {
    public class AlertDialog : Dialog
    {
        readonly Label _messageLabel;

        public AlertDialog() : base()
        {
            _messageLabel = new Label();
            Content = _messageLabel;

            Styles.RegisterStylable(this);
        }

        protected override void Closed()
        {
            _messageLabel.Unfocus();
        }

        protected override object GetValue()
        {
            return _messageLabel.Text;
        }

        /// <summary>
        /// Single-button form: the label is filled before delegating, so the message is already set
        /// when the base Show runs.
        /// </summary>
        public new Task<Result> Show(string title, string message, string negative)
        {
            _messageLabel.Text = message;
            return base.Show(title, negative);
        }

        /// <summary>
        /// The dialog starts fully transparent and stays invisible until the Utils.SetTimeout
        /// callback with delay 10 restores opacity. The base call receives negative before
        /// positive, the reverse of this method's parameter order.
        /// </summary>
        public new Task<Result> Show(string title, string message, string positive, string negative)
        {
            Opacity = 0d;
            _messageLabel.Text = message;
            Utils.SetTimeout(10, () => {
                Opacity = 1;
            });
            return base.Show(title, negative, positive);
        }

        public override void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            _messageLabel.TextColor = theme.TextColor;
            _messageLabel.FontSize = Styles.ContentFontSize(typeof(Label));
            // The bottom margin on iOS is 16 on large devices and 10 otherwise; every other
            // platform gets 0. For example, an iOS phone that is not large gets 10.
            _messageLabel.Margin = new Thickness(0, 0, 0, DeviceInfo.Platform == DevicePlatform.iOS ? Utils.IsLargeDevice() ? 16 : 10 : 0);
        }
    }
    public class CancelableLoadingDialog : Dialog
    {
        /// <summary>
        /// Cancel callback; it is cleared after its single call so that a later negative result
        /// does not run it again.
        /// </summary>
        Action _cancelAction;
        readonly Label _messageLabel;

        public CancelableLoadingDialog() : base()
        {
            var margin = Utils.IsLargeDevice() ? 20 : 10;

            var activityIndicator = new ActivityIndicator { IsRunning = true };
            _messageLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            Content =
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        activityIndicator,
                        _messageLabel,
                    },
                };

            // Android indents only the spinner's left edge. iOS also pads the spinner's top and
            // bottom and the label on all sides. The margin is 20 on large devices and 10
            // otherwise.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                activityIndicator.Margin = new Thickness(margin, 0, 0, 0);
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                activityIndicator.Margin = new Thickness(margin, margin, 0, margin);
                _messageLabel.Margin = new Thickness(margin);
            }

            // Zeroes the base dialog's title and content margins so the spinner row's own margins
            // set the spacing.
            TitleLabel.Margin = 0;
            ContentView.Margin = 0;

            Styles.RegisterStylable(this);
        }

        protected override void Closed()
        {
            _messageLabel.Unfocus();
        }

        protected override object GetValue()
        {
            return _messageLabel.Text;
        }

        /// <summary>
        /// Delegates to the base class's negative-result handling.
        /// </summary>
        public void Hide()
        {
            ReturnNegativeResult();
        }

        /// <summary>
        /// When a dialog is already current, only the message text changes: the earlier cancel
        /// action stays and no second dialog is opened. Otherwise the new action is stored and the
        /// dialog opens with an empty title, a "Cancel" button and an empty third argument.
        /// </summary>
        public new void Show(string message, Action cancelAction)
        {
            if (CurrentDialog != null)
            {
                _messageLabel.Text = message;
                return;
            }

            Opacity = 0d;
            _messageLabel.Text = message;
            _cancelAction = cancelAction;
            Utils.SetTimeout(10, () => {
                Opacity = 1;
            });

            Show("", "Cancel", "");
        }

        public override void RefreshStyles(Styles.Theme theme)
        {
            base.RefreshStyles(theme);

            _messageLabel.TextColor = theme.TextColor;
            _messageLabel.FontSize = Styles.ContentFontSize(typeof(Label));
            _messageLabel.Margin = new Thickness(0, 0, 0, Utils.IsLargeDevice() ? 16 : 6);
        }

        /// <summary>
        /// Runs the stored cancel action at most once, then answers false to the base class.
        /// </summary>
        protected override bool ReturningNegativeResult()
        {
            _cancelAction?.Invoke();
            _cancelAction = null;

            return false;
        }
    }
}
