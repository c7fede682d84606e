/*
 * Shows the Images collection as a horizontally scrolling row of photos, with a camera icon and a
 * photo count beneath it. Any change to Images triggers Update, which rebuilds the row from
 * scratch and rewrites the count, so callers change Images rather than TopStackLayout. Patch
 * reconciles Images to a target list through removals, inserts and moves, each of which raises its
 * own change and rebuild. Tapping the icon raises TakePhoto, and colours and font size arrive
 * through RefreshStyles once registered with Styles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components;

/// <summary>
/// A horizontal strip of photos with a camera button and a photo count below it.
/// </summary>
public class ImageList : ContentView, IStyleable {
	public readonly ObservableCollection<UniqueImage> Images = new ObservableCollection<UniqueImage>();
	public readonly ScrollView ScrollView;
	public readonly StackLayout TopStackLayout;
	public readonly StackLayout BottomStackLayout;
	public readonly IconButton TakePhotoButton;
	public readonly Label ImageCountLabel;
	public EventHandler TakePhoto;

	public ImageList() {
		TopStackLayout = new StackLayout {
			Orientation = StackOrientation.Horizontal,
			Spacing = 10,
			HeightRequest = 100,
		};
		ScrollView = new ScrollView {
			Orientation = ScrollOrientation.Horizontal,
			Content = TopStackLayout,
		};
		TakePhotoButton = new IconButton {
			Padding = 5,
			Label = { Text = "\uF030", FontSize = 25 },
		};
		ImageCountLabel = new Label {
			VerticalOptions = LayoutOptions.Center,
		};
		BottomStackLayout = new StackLayout {
			Orientation = StackOrientation.Horizontal,
			Children = { TakePhotoButton, ImageCountLabel },
		};
		Content = new StackLayout {
			Spacing = 0,
			Children = { ScrollView, BottomStackLayout },
		};

		TakePhotoButton.GestureRecognizers.OnTap(() => TakePhoto?.Invoke(this, new EventArgs()));
		Images.CollectionChanged += (sender, e) => Update();
		// Runs once so the count reads "0 photos" before any image is added.
		Update();

		Styles.RegisterStylable(this);
	}

	private void Update() {
		TopStackLayout.Children.Clear();
		foreach (var image in Images) {
			TopStackLayout.Children.Add(image);
		}
		// Only a count of exactly one is singular; zero and larger counts get "photos".
		ImageCountLabel.Text = Images.Count == 1 ? "1 photo" : $"{Images.Count} photos";
	}

	public UniqueImage Find(string uniqueId) => Images.FirstOrDefault(image => image.UniqueId == uniqueId);

	/// <summary> Make Images hold exactly the given images, in their order, keeping the ones already shown </summary>
	public Task Patch(List<UniqueImage> images) {
		// ToList takes a snapshot so removing items does not modify Images while Except is still
		// enumerating it.
		foreach (var image in Images.Except(images).ToList()) {
			Images.Remove(image);
		}
		// Example: Images [A,B,C] and target [C,A]; B was removed above, leaving [A,C]; at i=0 C
		// sits at 1 and moves to 0 giving [C,A]; at i=1 A is already in place.
		for (int i = 0; i < images.Count; i++) {
			int index = Images.IndexOf(images[i]);
			if (index == -1) {
				Images.Insert(i, images[i]);
			} else if (index != i) {
				Images.Move(index, i);
			}
		}
		// All work is done synchronously, so an already completed task is returned.
		return Task.CompletedTask;
	}

	public void RefreshStyles(Styles.Theme theme) {
		TakePhotoButton.Label.TextColor = theme.TextColor;
		ImageCountLabel.TextColor = theme.TextColor;
		ImageCountLabel.FontSize = Styles.SmallContentFontSize(typeof(Label));
	}
}
