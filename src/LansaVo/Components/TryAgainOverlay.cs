/*
 * Covers its area with an error screen: a bold title, a message in a ScrollView that scrolls both
 * ways, a "Tap to try again" prompt and a Cancel label. Show fills in the texts, makes the overlay
 * visible and stores the retry action. A tap on the overlay or on the message hides it and then
 * runs that action, while a tap on Cancel only hides it. Hide clears both texts and the stored
 * action, and RefreshStyles sets colours and font sizes from the theme.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;

namespace LansaVo.Components;

public class TryAgainOverlay : ContentView, IStyleable {
	private readonly Label _errorTitleLabel;
	private readonly Label _errorMessageLabel;
	private readonly Label _tryAgainLabel;
	private readonly Label _cancelLabel;
	/// <summary>
	/// Set by Show and cleared by Hide; while it is null, a retry tap only hides the overlay.
	/// </summary>
	private Action _tryAgainAction;

	public TryAgainOverlay() {
		IsClippedToBounds = true;

		_errorTitleLabel = new Label {
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.EndAndExpand,
			FontAttributes = FontAttributes.Bold,
			Margin = new Thickness(0, 15),
		};
		_errorMessageLabel = new Label {
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		};
		_tryAgainLabel = new Label {
			VerticalOptions = LayoutOptions.StartAndExpand,
			HorizontalOptions = LayoutOptions.Center,
			FontAttributes = FontAttributes.Bold,
			Text = "Tap to try again",
			Margin = new Thickness(0, 15),
		};
		
		// The title expands above with its text at the end, and the prompt expands below with its
		// text at the start, so both hug the message in the middle; Cancel follows the expanded
		// prompt at the foot.
		Content = new StackLayout {
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Spacing = 0,
			Children = { 
				_errorTitleLabel,
				new ScrollView { 
					Orientation = ScrollOrientation.Both,
					Content = _errorMessageLabel,
				},
				_tryAgainLabel,
				new ContentView() {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Content = (_cancelLabel = new Label {
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Center,
						FontAttributes = FontAttributes.Bold,
						Text = "Cancel",
						Margin = new Thickness(0, 30, 0, 30),
					})
				}
			}
		};

		GestureRecognizers.OnTap(HandleTryAgainTap);
		_errorMessageLabel.GestureRecognizers.OnTap(HandleTryAgainTap);
		_cancelLabel.GestureRecognizers.OnTap(HandleCancelTap);

		Styles.RegisterStylable(this);
	}

	void HandleCancelTap() => Hide();

	void HandleTryAgainTap() {
		// Copied before Hide because Hide nulls the field, so reading it afterwards would lose the
		// action. Running it after hiding also lets the action call Show again without that new
		// state being cleared.
		Action tryAgainAction = _tryAgainAction;
		Hide();
		tryAgainAction?.Invoke();
	}

	public void Hide() {
		_errorTitleLabel.Text = "";
		_errorMessageLabel.Text = "";
		IsVisible = false;
		_tryAgainAction = null;
	}

	public void Show(string errorTitle, string errorMessage, Action tryAgainAction) {
		_errorTitleLabel.Text = errorTitle;
		_errorMessageLabel.Text = errorMessage;
		IsVisible = true;
		_tryAgainAction = tryAgainAction;
	}

	public void RefreshStyles(Styles.Theme theme) {
		BackgroundColor = theme.BackgroundColor;
        _errorTitleLabel.TextColor = theme.TextColor;
        _errorMessageLabel.TextColor = theme.TextColor;
        _tryAgainLabel.TextColor = theme.TextColor;
        _cancelLabel.TextColor = theme.TextColor;
        _errorTitleLabel.FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label));
        _errorMessageLabel.FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label));
        _tryAgainLabel.FontSize = Styles.SmallContentFontSize(typeof(Microsoft.Maui.Controls.Label));
        _cancelLabel.FontSize = Styles.SmallContentFontSize(typeof(Microsoft.Maui.Controls.Label));
	}
}
