/*
 * Shows a list of choices in a dialog, optionally filtered by text, sorted and grouped, with
 * single or multiple selection, and returns the selected choices as its value. Show stores the
 * options, trims single-select input to one selected item and loads the choices into an observable
 * collection. That collection's change handler hooks each item's PropertyChanged and rebuilds the
 * visible list. UpdateList records each shown item's PreviousSelected, which cancel and negative
 * results restore. In single-select mode a tap marks the item and returns the positive result at
 * once, while the property handler clears every other item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Components;
using LansaVo.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace LansaVo.Dialogs;

public class ChoiceListDialog : Dialog {
	private readonly ExtendedEntry _filterEntry;
	/// <summary>
	/// Holds the full set of choices for the current Show; the collection view shows a sorted,
	/// filtered and grouped copy built by UpdateList, not this collection.
	/// </summary>
	private ObservableCollection<ChoiceListDialogChoice> _choices = new();
	private readonly CollectionView _choicesCollectionView;
	private int _groupCount;
	private int _itemCount;
	/// <summary>
	/// Every row built by the item template is kept so that Show can reset switch visibility on
	/// rows created under an earlier mode.
	/// </summary>
	private readonly List<ChoiceListDialogViewCell> _itemViews = new();
	/// <summary>
	/// Stays null until the first Show; the template, the selection and property handlers and
	/// UpdateList all read it.
	/// </summary>
	private ChoiceListDialogShowOptions _showOptions;
	private readonly StackLayout _content;

	public ChoiceListDialog() {
		_choices.CollectionChanged += HandleChoicesChanged;

		_filterEntry = new ExtendedEntry();
		_filterEntry.TextChanged += HandleFilterEntryTextChanged;

		_choicesCollectionView = new CollectionView {
			Margin = 0,
			SelectionMode = SelectionMode.Single,
			ItemTemplate = new DataTemplate(() => {
				var viewCell = new ChoiceListDialogViewCell();
				viewCell.ShowSwitch(_showOptions.IsMultiSelect);
				_itemViews.Add(viewCell);
				return viewCell;
			})
		};
		// Selection works only as a tap signal: multi-select flips the item's Selected,
		// single-select sets it and closes with the positive result.
		_choicesCollectionView.SelectionChanged += (sender, e) => {
			if (_choicesCollectionView.SelectedItem is ChoiceListDialogChoice item) {
				if (_showOptions.IsMultiSelect) {
					item.Selected = !item.Selected;
				} else {
					item.Selected = true;
				}
			}

			// Resetting to null raises SelectionChanged again, but the null item fails the type
			// test, so nothing is toggled a second time.
			_choicesCollectionView.SelectedItem = null;
			if (!_showOptions.IsMultiSelect) {
				ReturnPositiveResult();
			}
		};

		_content = new StackLayout {
			Spacing = 10,
			Orientation = StackOrientation.Vertical,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Children = { _filterEntry, _choicesCollectionView },
		};
		Content = _content;
		Styles.RegisterStylable(this);
	}

	/// <summary>
	/// Restores each choice to the state UpdateList recorded when it was first shown; choices never
	/// shown, because they were filtered out, keep a null PreviousSelected and are left as they
	/// are.
	/// </summary>
	protected override bool ReturningCanceledResult() {
		base.ReturningCanceledResult();
		foreach (var choice in _choices) {
			if (choice.PreviousSelected != null) {
				choice.Selected = choice.PreviousSelected.Value;
			}
		}

		return false;
	}

	protected override bool ReturningNegativeResult() {

		base.ReturningNegativeResult();
		foreach (var choice in _choices) {
			if (choice.PreviousSelected != null) {
				choice.Selected = choice.PreviousSelected.Value;
			}
		}

		return false;
	}

	protected override void Closed() {
		base.Closed();
		// clearing raises a reset that names no old items: let go of them here
		foreach (var choice in _choices) {
			choice.PropertyChanged -= HandleChoicePropertyChanged;
		}
		_choices.Clear();
	}

	protected override void Closing() {
		base.Closing();
		_filterEntry.Unfocus();
	}

	/// <summary>
	/// Builds a new list of selected choices in the order Show received them, whatever the sorting
	/// or filter.
	/// </summary>
	protected override object GetValue() {
		return _choices
			.Where(i => i.Selected)
			.ToList();
	}

	private void HandleFilterEntryTextChanged(object sender, TextChangedEventArgs e) {
		UpdateList();
	}

	/// <summary>
	/// Unhooks items reported as removed, hooks added ones, then rebuilds the view, so each Add in
	/// Show causes one rebuild.
	/// </summary>
	private void HandleChoicesChanged(object sender, NotifyCollectionChangedEventArgs e) {
		if (e.OldItems != null) {
			foreach (INotifyPropertyChanged item in e.OldItems) {
				item.PropertyChanged -= HandleChoicePropertyChanged;
			}
		}

		if (e.NewItems != null) {
			foreach (INotifyPropertyChanged item in e.NewItems) {
				item.PropertyChanged += HandleChoicePropertyChanged;
			}
		}

		UpdateList();
	}

	/// <summary>
	/// In single-select mode, any change on a selected choice deselects all others. Those writes
	/// re-enter here but stop at the !Selected test.
	/// </summary>
	private void HandleChoicePropertyChanged(object sender, PropertyChangedEventArgs e) {
		if (_showOptions.IsMultiSelect) {
			return;
		}

		if (sender is not ChoiceListDialogChoice selectedChoice || !selectedChoice.Selected) {
			return;
		}

		foreach (var choice in _choices) {
			if (choice != selectedChoice) {
				choice.Selected = false;
			}
		}
	}

	public Task<Result> Show(string title, string cancel, string accept, List<ChoiceListDialogChoice> choices,
		ChoiceListDialogShowOptions options) {
		_showOptions = options;
		_choices.Clear();
		// Keeps only the first choice already marked, before any item is hooked; e.g. flags [F, T,
		// F, T] become [F, T, F, F].
		if (!options.IsMultiSelect) {
			var selected = false;
			foreach (var choice in choices) {
				if (choice.Selected) {
					selected = true;
				} else if (selected) {
					choice.Selected = false;
				}
			}
		}

		// Clearing a non-empty filter raises TextChanged, which rebuilds the list while _choices
		// is still empty.
		_filterEntry.Text = "";
		_filterEntry.IsVisible = options.ShowFilter;

		foreach (var choice in choices) {
			// Resetting to null lets UpdateList record this Show's state the first time each
			// choice is displayed.
			choice.PreviousSelected = null;
			_choices.Add(choice);
		}

		// Rows created in an earlier Show keep their old switch visibility until set here; new
		// rows read _showOptions in the template.
		foreach (var itemView in _itemViews) {
			itemView.ShowSwitch(options.IsMultiSelect);
		}

		// The dialog stays transparent until the timeout fires, then is made fully opaque.
		Opacity = 0;
		UpdateList();
		Utils.SetTimeout(10, () => { Opacity = 1; });
		if (options.ShowFilter && options.AutoFocusFilter) {
			_filterEntry.Focus();
		}

		return Show(title, cancel, accept);
	}

	/// <summary>
	/// Sorts by GroupName, then puts empty Text first, then orders by Text, all ordinal; e.g. in
	/// one group "", "b", "a" becomes "", "a", "b". The filter is a lower-cased substring test, so
	/// "ap" matches "Apple".
	/// </summary>
	private void UpdateList() {
		var list = _choices.ToList();
		if (_showOptions.IsSorted) {
			list.Sort((a, b) => {
				if (a.GroupName != b.GroupName) {
					return string.Compare(a.GroupName, b.GroupName, StringComparison.Ordinal);
				}

				if (a.Text == "") {
					return b.Text == "" ? 0 : -1;
				}

				if (b.Text == "") {
					return 1;
				}

				return string.Compare(a.Text, b.Text, StringComparison.Ordinal);
			});
		}

		var filterText = _filterEntry.Text?.ToLower();
		var filteredItems = string.IsNullOrEmpty(filterText)
			? list.ToList()
			: list.Where(c => c.Text.ToLower().Contains(filterText)).ToList();

		var groups = new List<ChoiceListDialogChoiceGroup>();
		foreach (var choice in filteredItems) {
			// Only the first-seen state is stored; later rebuilds from filter edits or toggles do
			// not overwrite it.
			choice.PreviousSelected ??= choice.Selected;
			// Groups appear in order of first occurrence, and the linear search matches GroupName
			// by equality.
			var group = groups.Find(g => g.GroupName == choice.GroupName);
			if (group == null) {
				group = new ChoiceListDialogChoiceGroup(choice.GroupName);
				groups.Add(group);
			}

			group.Add(choice);
		}

		_groupCount = groups.Count;
		_itemCount = filteredItems.Count;
		// With no matches the list is emptied and collapsed. With one group its items are bound
		// directly, so no header rows are counted.
		if (groups.Count == 0) {
			_choicesCollectionView.ItemsSource = null;
			_choicesCollectionView.HeightRequest = 0;
			return;
		} else if (groups.Count > 1) {
			_choicesCollectionView.ItemsSource = groups;
		} else {
			_choicesCollectionView.ItemsSource = groups[0];
		}

		UpdateListViewHeight();
	}

	public void UpdateListViewHeight() {
		// Header rows count only when there is more than one group. E.g. on a small device, 12
		// items in 3 groups give 15 rows, capped at 10, so 40 * 10 + 5 = 405, then limited to 65%
		// of App.Height (325 if that is 500).
		var itemsCount = _itemCount + (_groupCount > 1 ? _groupCount : 0);
		var maxVisibleItems = Utils.IsLargeDevice() ? 14 : 10;
		var visibleItemsMaxHeight = (Utils.IsLargeDevice() ? 50 : 40) * Math.Min(itemsCount, maxVisibleItems) + 5;
		var screenHeightMax = App.Height * 0.65;
		_choicesCollectionView.HeightRequest = Math.Min(visibleItemsMaxHeight, screenHeightMax);
	}

	public override void RefreshStyles(Styles.Theme theme) {
		base.RefreshStyles(theme);
		// Platforms other than Android and iOS keep their default backgrounds.
		_filterEntry.Margin = new Thickness(0, 5, 0, 0);
		if (DeviceInfo.Platform == DevicePlatform.Android) {
			// Match the collection view's background color with the dialog's background color.
			_content.BackgroundColor = theme.BackgroundColor;
			_choicesCollectionView.BackgroundColor = theme.BackgroundColor;
		} else if (DeviceInfo.Platform == DevicePlatform.iOS) {
			// Match the collection view's background color with the dialog's background color.
			_content.BackgroundColor = theme.BackgroundColor;
			_choicesCollectionView.BackgroundColor = theme.BackgroundColor;
		}
	}
}

/// <summary>
/// An observable list of choices that share the GroupName UpdateList grouped them by; it is bound
/// either as the whole ItemsSource or as one element of it.
/// </summary>
public class ChoiceListDialogChoiceGroup : ObservableCollection<ChoiceListDialogChoice> {
	public ChoiceListDialogChoiceGroup(string groupName) {
		GroupName = groupName;
	}

	public string GroupName { get; }
}

public class ChoiceListDialogHeaderViewCell : ContentView, IStyleable {
	private readonly Label _textLabel;

	public ChoiceListDialogHeaderViewCell() {
		_textLabel = new Label {
			FontAttributes = FontAttributes.Bold,
			FontSize = Device.GetNamedSize(Utils.IsLargeDevice() ? NamedSize.Large : NamedSize.Medium, typeof(Label)),
			LineBreakMode = LineBreakMode.TailTruncation,
			VerticalTextAlignment = TextAlignment.Center,
			TextColor = Colors.Black,
			BackgroundColor = Colors.Transparent,
			TranslationY = 1,
		};
		var rootLayout = new Grid {
			RowSpacing = 0,
			ColumnSpacing = 5,
			ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star),
			RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star),
			BackgroundColor = Colors.Transparent,
		};
		ViewUtils.GridAddRow(rootLayout, 0, _textLabel);
		Content = rootLayout;
		Styles.RegisterStylable(this);
		RefreshStyles(Styles.CurrentTheme);
	}

	protected override void OnBindingContextChanged() {
		base.OnBindingContextChanged();
		// Any binding context other than a group shows an empty header.
		var group = BindingContext as ChoiceListDialogChoiceGroup;
		_textLabel.Text = group?.GroupName ?? "";
	}

	public void RefreshStyles(Styles.Theme theme) {
		_textLabel.TextColor = theme.TextColor;
		_textLabel.BackgroundColor = theme.BackgroundColor;
		Content.BackgroundColor = theme.BackgroundColor;
	}
}

public class ChoiceListDialogResult {
	public List<ChoiceListDialogChoice> Choices = new();

	public ChoiceListDialogChoice Choice {
		// Returns null when Choices is null or empty, otherwise the first entry.
		get => Choices?.Count > 0 ? Choices[0] : null;
	}
}

/// <summary>
/// By default, selection is multiple and sorted, and the filter is hidden.
/// </summary>
public class ChoiceListDialogShowOptions {
	public bool ShowFilter;
	public bool AutoFocusFilter;
	public string AcceptText = "Accept";
	public string CancelText = "Cancel";
	public string TitleText = "";
	public bool IsMultiSelect = true;
	public bool IsSorted = true;

	public ChoiceListDialogShowOptions() {
	}

	public ChoiceListDialogShowOptions(string titleText, string cancelText) {
		TitleText = titleText;
		CancelText = cancelText;
	}

	public ChoiceListDialogShowOptions(string titleText, string cancelText, string acceptText) {
		TitleText = titleText;
		CancelText = cancelText;
		AcceptText = acceptText;
	}
}

public class ChoiceListDialogViewCell : ContentView, IStyleable {
	private readonly Switch _selectedSwitch;
	private readonly Label _textLabel;

	public ChoiceListDialogViewCell() {
		_selectedSwitch = new Switch();
		_textLabel = new Label {
			FontSize = Device.GetNamedSize(Utils.IsLargeDevice() ? NamedSize.Large : NamedSize.Medium, typeof(Label)),
			LineBreakMode = LineBreakMode.TailTruncation,
			VerticalTextAlignment = TextAlignment.Center,
		};
		// The row height is 75% of the base height, truncated: 37 on large devices and 30
		// otherwise.
		var heightRequest = Utils.IsLargeDevice() ? 50 : 40;
		heightRequest = (int)(heightRequest * 0.75);
		var rootLayout = new Grid {
			RowSpacing = 0,
			ColumnSpacing = 5,
			Margin = new Thickness(0, 5),
			ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Auto, GridLength.Star),
			RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star),
			HeightRequest = heightRequest,
		};
		ViewUtils.GridAddRow(rootLayout, 0, _selectedSwitch, _textLabel);
		Content = rootLayout;
		Styles.RegisterStylable(this);
		RefreshStyles(Styles.CurrentTheme);
	}

	public void ShowSwitch(bool show) {
		_selectedSwitch.IsVisible = show;
	}

	protected override void OnBindingContextChanged() {
		base.OnBindingContextChanged();
		var choice = BindingContext as ChoiceListDialogChoice;
		// Values are set directly, then bound two-way to the context, so toggling the switch
		// writes Selected and triggers the dialog's property handler.
		_selectedSwitch.IsToggled = choice?.Selected ?? false;
		_textLabel.Text = choice?.Text ?? "";
		_selectedSwitch.SetBinding(Switch.IsToggledProperty, nameof(ChoiceListDialogChoice.Selected), BindingMode.TwoWay);
		_textLabel.SetBinding(Label.TextProperty, nameof(ChoiceListDialogChoice.Text), BindingMode.TwoWay);
	}

	public void RefreshStyles(Styles.Theme theme) {
		_textLabel.TextColor = theme.TextColor;
	}
}
