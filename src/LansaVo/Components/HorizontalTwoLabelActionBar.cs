/*
 * Builds a bar of two equal-width tappable sections, each a padded bold label, and forwards a tap
 * on either section to LeftTapped or RightTapped with the bar itself as sender. The constructor
 * registers the bar with Styles, which then calls RefreshStyles to apply the theme's colours and
 * font sizes. UpdateLabels sets both texts and hides whichever section gets null, empty or
 * whitespace text.
 */
using System;

using Microsoft.Maui.Controls;

namespace LansaVo.Components;

/// <summary>
/// An ActionBar with two actions side by side; an action with no text is hidden.
/// </summary>
public class HorizontalTwoLabelActionBar : ActionBar {

	public readonly Label LeftActionLabel;
	public readonly Label RightActionLabel;
	private readonly ContentView _leftContentView, _rightContentView;
	public EventHandler LeftTapped;
	public EventHandler RightTapped;

	public HorizontalTwoLabelActionBar() {
		LeftActionLabel = new Label {
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			FontAttributes = FontAttributes.Bold,
		};
		RightActionLabel = new Label {
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			FontAttributes = FontAttributes.Bold,
		};

		// Both sections use GridLength.Star so they split the width evenly; each lambda reads its
		// handler at tap time, so handlers assigned after construction still fire.
		Sections.Add(new FormHeaderSection {
			GridLength = GridLength.Star,
			View = _leftContentView = new ContentView { Padding = 15, Content = LeftActionLabel },
			Tapped = (sender, e) => LeftTapped?.Invoke(this, new EventArgs()),
		});
		Sections.Add(new FormHeaderSection {
			GridLength = GridLength.Star,
			View = _rightContentView = new ContentView { Padding = 15, Content = RightActionLabel },
			Tapped = (sender, e) => RightTapped?.Invoke(this, new EventArgs()),
		});

		Styles.RegisterStylable(this);
	}

	public override void RefreshStyles(Styles.Theme theme) {
		base.RefreshStyles(theme);

		BackgroundColor = theme.SecondaryColor;
		LeftActionLabel.TextColor = theme.TextColor;
		RightActionLabel.TextColor = theme.TextColor;
		LeftActionLabel.FontSize = Styles.ContentFontSize(typeof(Label));
		RightActionLabel.FontSize = Styles.ContentFontSize(typeof(Label));
	}

	public void UpdateLabels(string left, string right) {
		LeftActionLabel.Text = left;
		RightActionLabel.Text = right;

		// Hiding the ContentView rather than the label removes the whole padded section, so an
		// empty action leaves no tappable blank area.
		_leftContentView.IsVisible = !string.IsNullOrWhiteSpace(left);
		_rightContentView.IsVisible = !string.IsNullOrWhiteSpace(right);
	}
}
