/*
 * Shows a message in a dialog with caller-chosen background and text colors, offering either a
 * negative button alone or both positive and negative buttons. Its value is the message text. Each
 * Show stores the colors and calls Styles.RefreshStyle, so that RefreshStyles paints the root, the
 * button containers and all labels with them before the base Show opens the dialog.
 */
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace LansaVo.Dialogs;

public class ColoredAlertDialog : Dialog {
	private readonly Label _messageLabel;
	/// <summary>
	/// Stays transparent until a Show sets it; later theme refreshes reuse the last colors given.
	/// </summary>
	private Color _backgroundColor = Colors.Transparent;
	private Color _textColor = Colors.Transparent;

	public ColoredAlertDialog() {
		_messageLabel = new Label();
		Content = _messageLabel;
		Styles.RegisterStylable(this);
	}

	protected override void Closed() {
		_messageLabel.Unfocus();
	}

	protected override object GetValue() {
		return _messageLabel.Text;
	}

	public Task<Result> Show(string title, string message, string negative, Color backgroundColor,
		Color textColor) {
		_backgroundColor = backgroundColor;
		_textColor = textColor;
		Styles.RefreshStyle(this);
		_messageLabel.Text = message;
		// Null is passed as the accept label, so only the negative text is supplied.
		return Show(title, negative, null);
	}

	public Task<Result> Show(string title, string message, string positive, string negative, Color backgroundColor,
		Color textColor) {
		_backgroundColor = backgroundColor;
		_textColor = textColor;
		Styles.RefreshStyle(this);
		Opacity = 0;
		_messageLabel.Text = message;
		Utils.SetTimeout(10, () => { Opacity = 1; });
		return Show(title, negative, positive);
	}

	public override void RefreshStyles(Styles.Theme theme) {
		base.RefreshStyles(theme);
		RootContentView.BackgroundColor = _backgroundColor;
		NegativeLabelContainer.BackgroundColor = _backgroundColor;
		PositiveLabelContainer.BackgroundColor = _backgroundColor;
		TitleLabel.TextColor = _textColor;
		NegativeLabel.TextColor = _textColor;
		PositiveLabel.TextColor = _textColor;
		_messageLabel.TextColor = _textColor;
		_messageLabel.FontSize = Styles.ContentFontSize(typeof(Label));
		// Adds a bottom margin on iOS only: 16 on large devices and 10 otherwise.
		_messageLabel.Margin = new Thickness(0, 0, 0,
			DeviceInfo.Platform == DevicePlatform.iOS
				? Utils.IsLargeDevice()
					? 16
					: 10
				: 0);
	}
}
