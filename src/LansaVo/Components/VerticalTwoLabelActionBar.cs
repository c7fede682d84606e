using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;

namespace LansaVo.Components;

/// <summary>
/// A subclass of ActionBar that has it's back end modified to instead of having
/// it display using a Segmented control, instead makes it in a vertical format
/// with the action on top and the subtext on the bottom.
/// This ends up also making the default arrow cell icon that it has in it's
/// section unnecessary so that's removed here too.
/// </summary>
public class VerticalTwoLabelActionBar : ActionBar, IStyleable {

	public readonly Label PrimaryActionLabel;
	public readonly Label SecondaryActionLabel;
	private readonly StackLayout _stackLayout;
	public EventHandler Tapped;

	/// <summary>
	/// The stack fills exactly the height given to the bar.
	/// </summary>
	public new double HeightRequest { 
		get => base.HeightRequest;
		set {
			base.HeightRequest = value;
			_stackLayout.HeightRequest = value;
		}
	}

	public VerticalTwoLabelActionBar() {
		PrimaryActionLabel = new Label { 
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.EndAndExpand,
			FontAttributes = FontAttributes.Bold,
		};
		SecondaryActionLabel = new Label { 
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.StartAndExpand,
		};

		// A single Star section takes the full width, and the whole stack is the tap area.
		Sections.Add(new FormHeaderSection {
			GridLength = GridLength.Star,
			View = _stackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = 3,
				Children = {
					PrimaryActionLabel,
					SecondaryActionLabel,
				},
			}, 
			Tapped = HandleActionLabelTapped,
		});

		Styles.RegisterStylable(this);
	}
	
	/// <summary>
	/// Blanks the texts but leaves visibility and alignment as UpdateLabels last set them.
	/// </summary>
	public void Clear() {
		PrimaryActionLabel.Text = "";
		SecondaryActionLabel.Text = "";
	}

	void HandleActionLabelTapped(object sender, EventArgs eventArgs) {
		Tapped?.Invoke(this, new EventArgs());
	}

	public override void RefreshStyles(Styles.Theme theme) {
		base.RefreshStyles(theme);
		
		// BackgroundColor is set after base.RefreshStyles, so this colour wins.
		BackgroundColor = theme.SecondaryColor;
		PrimaryActionLabel.TextColor = theme.TextColor;
		SecondaryActionLabel.TextColor = theme.TextColor;
        PrimaryActionLabel.FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label));
        SecondaryActionLabel.FontSize = Styles.SmallContentFontSize(typeof(Microsoft.Maui.Controls.Label));
	}

    /// <summary>
    /// Null or whitespace text hides that label. When both are shown, the primary sits at the
    /// bottom of the upper half and the secondary at the top of the lower half, meeting in the
    /// middle 3 apart. When only one is shown, it is centred.
    /// </summary>
    public void UpdateLabels(string primaryText, string secondaryText) {
        PrimaryActionLabel.Text = primaryText;
        SecondaryActionLabel.Text = secondaryText;

        PrimaryActionLabel.IsVisible = !string.IsNullOrWhiteSpace(primaryText);
        SecondaryActionLabel.IsVisible = !string.IsNullOrWhiteSpace(secondaryText);

        PrimaryActionLabel.VerticalOptions = SecondaryActionLabel.IsVisible
            ? LayoutOptions.EndAndExpand
            : LayoutOptions.CenterAndExpand;
        SecondaryActionLabel.VerticalOptions = PrimaryActionLabel.IsVisible
            ? LayoutOptions.StartAndExpand
            : LayoutOptions.CenterAndExpand;
    }
}
