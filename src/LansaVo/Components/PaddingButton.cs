/*
 * Builds a tappable button from a Frame that holds a padded ContentView, which in turn holds a
 * Label the caller assigns. A tap first raises Clicked, then flashes the padding view and the
 * label to the theme's secondary colour and back to the primary colour, 50 ms each way.
 * RefreshStyles applies the colours, the 15-unit padding and the font size, and the control
 * registers itself with Styles.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using LansaVo.Interfaces;

namespace LansaVo.Components;

public class PaddingButton : Frame, IStyleable {
	private Microsoft.Maui.Controls.Label _label;
	public Microsoft.Maui.Controls.Label Label {
		get => _label;
		// Assigning the label also places it inside the padding view, so a label set after
		// construction still appears.
		set => _contentView.Content = (_label = value);
	}

	private ContentView _contentView;
	public EventHandler Clicked;

	public PaddingButton() {
		HasShadow = false;
		CornerRadius = 5;
		Padding = 0;
		IsClippedToBounds = true;

		GestureRecognizers.OnTap(async () => {
			Clicked?.Invoke(this, new EventArgs());

			try {
				await Task.WhenAll(
					_contentView.FadeBackgroundColorTo(Styles.CurrentTheme.SecondaryColor, 50),
					_label.FadeBackgroundColorTo(Styles.CurrentTheme.SecondaryColor, 50)
				);
				await Task.WhenAll(
					_contentView.FadeBackgroundColorTo(Styles.CurrentTheme.PrimaryColor, 50),
					_label.FadeBackgroundColorTo(Styles.CurrentTheme.PrimaryColor, 50)
				);
			} catch (Exception) {}
		});

		// The Label property is still null at this point, so the padding view starts empty until
		// the Label setter fills it.
		Content = _contentView = new ContentView {
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Content = Label
		};

		Styles.RegisterStylable(this);
	}

	public void RefreshStyles(Styles.Theme theme) {
		_contentView.BackgroundColor = theme.PrimaryColor;
        _contentView.Padding = 15;

        Label.BackgroundColor = theme.PrimaryColor;
		Label.TextColor = theme.TextColor;
        Label.FontSize = Styles.ButtonFontSize(typeof(Microsoft.Maui.Controls.Label));
	}
}
