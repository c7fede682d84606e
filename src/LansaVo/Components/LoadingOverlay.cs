/*
 * Covers the screen with a translucent panel holding a running spinner, a message and, only when
 * Show receives a cancel action, a tappable "Cancel" label. Show and Hide switch visibility and
 * the spinner together, and Hide forgets the cancel action. Update changes just the message.
 * Colours and font sizes arrive through RefreshStyles after registration with Styles.
 */
using System;

using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components;

/// <summary>
/// Covers the screen with a spinner and a message while the app works; optionally offers to cancel.
/// </summary>
public class LoadingOverlay : ContentView, IStyleable {
	private readonly ActivityIndicator _activityIndicator;
	private readonly Label _messageLabel;
	private readonly Label _cancelLabel;
	private Action _cancelAction;

	public LoadingOverlay() {
		_activityIndicator = new ActivityIndicator {
			HorizontalOptions = LayoutOptions.Center,
		};
		_messageLabel = new Label {
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
		};
		_cancelLabel = new Label {
			HorizontalOptions = LayoutOptions.Center,
			FontAttributes = FontAttributes.Bold,
			Text = "Cancel",
			Margin = new Thickness(0, 30),
			IsVisible = false,
		};

		Content = new StackLayout {
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			Spacing = 15,
			Children = { _activityIndicator, _messageLabel, _cancelLabel },
		};

		_cancelLabel.GestureRecognizers.OnTap(HandleCancelTap);

		Styles.RegisterStylable(this);
	}

	void HandleCancelTap() {
		// The action is copied first because Hide clears the field; the overlay is therefore
		// hidden before the callback runs, and a Show made inside the callback keeps its new
		// action.
		Action cancelAction = _cancelAction;
		Hide();
		cancelAction?.Invoke();
	}

	public void Show(string message, Action cancel = null) {
		_messageLabel.Text = message;
		_cancelAction = cancel;
		_cancelLabel.IsVisible = cancel != null;
		_activityIndicator.IsRunning = true;
		IsVisible = true;
	}

	public void Update(string message) {
		_messageLabel.Text = message;
	}

	public void Hide() {
		IsVisible = false;
		_activityIndicator.IsRunning = false;
		_cancelAction = null;
	}

	public void RefreshStyles(Styles.Theme theme) {
		// An alpha of 0.85 lets the screen underneath show faintly through the panel.
		BackgroundColor = theme.BackgroundColor.WithAlpha(0.85f);
		_messageLabel.TextColor = theme.TextColor;
		_cancelLabel.TextColor = theme.TextColor;
		_messageLabel.FontSize = Styles.ContentFontSize(typeof(Label));
		_cancelLabel.FontSize = Styles.SmallContentFontSize(typeof(Label));
	}
}
