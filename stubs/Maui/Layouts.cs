// Plain stand-in of MAUI Controls' layouts (Layout, StackLayout, Grid, AbsoluteLayout): children kept in order with their parent set, grid cells kept as attached values, no measuring.
using System.Collections;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls
{
	public abstract class Layout : View, IList<IView>
	{
		readonly List<IView> _children = new();

		public IList<IView> Children => this;
		public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
		public bool IsClippedToBounds { get => Get(false); set => Set(value); }
		public SafeAreaEdges SafeAreaEdges { get => Get<SafeAreaEdges>(); set => Set(value); }

		public int Count => _children.Count;
		public bool IsReadOnly => false;

		public IView this[int index]
		{
			get => _children[index];
			set { Release(_children[index]); _children[index] = value; Adopt(value); }
		}

		public void Add(IView child) { _children.Add(child); Adopt(child); }
		public void Insert(int index, IView child) { _children.Insert(index, child); Adopt(child); }
		public void RemoveAt(int index) => Remove(_children[index]);
		public void Clear() { var old = _children.ToList(); _children.Clear(); old.ForEach(Release); }
		public bool Contains(IView child) => _children.Contains(child);
		public int IndexOf(IView child) => _children.IndexOf(child);
		public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);
		public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Remove(IView child)
		{
			if (!_children.Remove(child)) return false;
			Release(child);
			return true;
		}

		internal override IEnumerable<Element> Kids() => _children.OfType<Element>();
	}

	public abstract class StackBase : Layout
	{
		public double Spacing { get => Get(0d); set => Set(value); }
	}

	public class StackLayout : StackBase
	{
		public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
	}

	public sealed class ColumnDefinition
	{
		public GridLength Width { get; set; } = GridLength.Star;
	}

	public sealed class RowDefinition
	{
		public GridLength Height { get; set; } = GridLength.Star;
	}

	public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
	{
	}

	public sealed class RowDefinitionCollection : List<RowDefinition>
	{
	}

	public class Grid : Layout
	{
		/// <summary>
		/// No validator is passed here, so a negative row or column and a span below 1 are stored
		/// as given; MAUI's Grid rejects such values with an ArgumentException.
		/// </summary>
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

		public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
		public RowDefinitionCollection RowDefinitions { get; set; } = new();
		public double ColumnSpacing { get => Get(0d); set => Set(value); }
		public double RowSpacing { get => Get(0d); set => Set(value); }

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
	}

	public static class GridExtensions
	{
		public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
		{
			grid.Add(view);
			// MAUI's Add takes any IView, but here a view that is not a BindableObject fails this
			// cast with an InvalidCastException, after it has already been added as a child.
			Grid.SetColumn((BindableObject)view, column);
			Grid.SetRow((BindableObject)view, row);
		}
	}

	public class AbsoluteLayout : Layout
	{
		public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));
		public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

		public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
	}
}
