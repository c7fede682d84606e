// Plain stand-in of MAUI Controls' item views (CollectionView, DataTemplate, ViewCell; ListView only as TrackedListView's base): one item view per ItemsSource item, kept in step with the source; selection raises its events.
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.Maui.Controls
{
	/// <summary>
	/// Item views are built eagerly, one per source item, with no virtualization as in MAUI's
	/// CollectionView. An Add or Remove carrying an index is mirrored in place; any other change
	/// rebuilds every item view.
	/// </summary>
	public class DataTemplate
	{
		readonly Func<object> _loadTemplate;

		public DataTemplate(Func<object> loadTemplate) => _loadTemplate = loadTemplate;

		public object CreateContent() => _loadTemplate();
	}

	public abstract class Cell : Element
	{
	}

	public class ViewCell : Cell
	{
		public View View { get => Get<View>(); set => SetChild(value); }

		internal override IEnumerable<Element> Kids() => [View];
	}

	public abstract class ItemsView : View
	{
		readonly List<Element> _items = new();
		IEnumerable _itemsSource;
		DataTemplate _itemTemplate;

		public IEnumerable ItemsSource
		{
			get => _itemsSource;
			set
			{
				if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= HandleItemsSourceChanged;
				_itemsSource = value;
				if (value is INotifyCollectionChanged observed) observed.CollectionChanged += HandleItemsSourceChanged;
				Rebuild();
				OnPropertyChanged();
			}
		}

		public DataTemplate ItemTemplate
		{
			get => _itemTemplate;
			set { _itemTemplate = value; Rebuild(); OnPropertyChanged(); }
		}

		/// <summary>Host: the view made for each item, in ItemsSource order (a ViewCell's View); its BindingContext is the item.</summary>
		public IReadOnlyList<View> ItemViews => _items.Select(e => e as View ?? (e as ViewCell)?.View).ToList();

		/// <summary>Host: a finger tap on the row of <paramref name="item"/>.</summary>
		public abstract void SendItemTapped(object item);

		internal override IEnumerable<Element> Kids() => _items;

		Element Make(object item)
		{
			var element = _itemTemplate?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
			element.BindingContext = item;
			element.Parent = this;
			return element;
		}

		void Rebuild()
		{
			_items.ForEach(Release);
			_items.Clear();
			foreach (var item in _itemsSource ?? Array.Empty<object>()) _items.Add(Make(item));
		}

		void HandleItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
				_items.InsertRange(e.NewStartingIndex, e.NewItems.Cast<object>().Select(Make).ToList());
			else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
			{
				var removed = _items.GetRange(e.OldStartingIndex, e.OldItems.Count);
				_items.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
				removed.ForEach(Release);
			}
			else Rebuild();
		}
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		internal SelectionChangedEventArgs(object previous, object current)
		{
			PreviousSelection = previous == null ? [] : [previous];
			CurrentSelection = current == null ? [] : [current];
		}

		public IReadOnlyList<object> PreviousSelection { get; }
		public IReadOnlyList<object> CurrentSelection { get; }
	}

	public class SelectableItemsView : ItemsView
	{
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o, n)));

		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public SelectionMode SelectionMode { get => Get(SelectionMode.None); set => Set(value); }

		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public override void SendItemTapped(object item)
		{
			// Multiple behaves like Single here, because a tap replaces SelectedItem; MAUI's
			// multiple selection fills SelectedItems instead.
			if (SelectionMode != SelectionMode.None) SelectedItem = item;
		}
	}

	public class CollectionView : SelectableItemsView
	{
	}

	public class ListView : View
	{
		/// <summary>
		/// The caching strategy is ignored, and this ListView shows no items.
		/// </summary>
		public ListView(ListViewCachingStrategy cachingStrategy) { }
	}
}
