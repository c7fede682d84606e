// Plain stand-in of MAUI Core's primitives: Thickness, CornerRadius, GridLength, SizeRequest, Keyboard, Easing and text/layout enums.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
	public struct Thickness
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
		public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public static implicit operator Thickness(double uniformSize) => new(uniformSize);
	}

	public struct CornerRadius
	{
		public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }

		public double TopLeft { get; }
		public double TopRight { get; }
		public double BottomLeft { get; }
		public double BottomRight { get; }
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public struct GridLength
	{
		public static readonly GridLength Auto = new(1, GridUnitType.Auto);
		public static readonly GridLength Star = new(1, GridUnitType.Star);

		/// <summary>
		/// Any value is kept here, negative and NaN included, whereas MAUI's GridLength throws an
		/// ArgumentException for them.
		/// </summary>
		public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

		public double Value { get; }
		public GridUnitType GridUnitType { get; }

		public static implicit operator GridLength(double absoluteValue) => new(absoluteValue, GridUnitType.Absolute);
	}

	public struct SizeRequest
	{
		public SizeRequest(Size request) { Request = request; }

		public Size Request { get; set; }
	}

	public struct SafeAreaEdges
	{
		bool _all;

		public static SafeAreaEdges All => new() { _all = true };
		public static SafeAreaEdges None => default;

		public override string ToString() => _all ? "All" : "None";
	}

	public class Keyboard
	{
		readonly string _name;

		Keyboard(string name) => _name = name;

		public static Keyboard Default { get; } = new("Default");
		public static Keyboard Email { get; } = new("Email");
		public static Keyboard Numeric { get; } = new("Numeric");
		public static Keyboard Url { get; } = new("Url");

		public override string ToString() => _name;
	}

	public class Easing
	{
		/// <summary>
		/// Linear carries no curve here and the class has no Ease method; in MAUI an Easing wraps a
		/// function from progress to eased progress, and Linear returns its input unchanged.
		/// </summary>
		public static readonly Easing Linear = new();
	}

	public enum TextAlignment { Start, Center, End, Justify }

	[Flags]
	public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }

	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

	public enum Aspect { AspectFit, AspectFill, Fill, Center }

	public enum ScrollToPosition { MakeVisible, Start, Center, End }
}

namespace Microsoft.Maui.Graphics
{
	public interface IShape
	{
	}
}

namespace Microsoft.Maui.Layouts
{
	[Flags]
	public enum AbsoluteLayoutFlags
	{
		None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
		PositionProportional = 3, SizeProportional = 12, All = ~0,
	}
}

namespace Microsoft.Maui.Controls
{
	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions
	{
		public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);

		public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

		public LayoutAlignment Alignment { get; }
		public bool Expands { get; }
	}

	[Flags]
	public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

	public enum NamedSize { Default, Micro, Small, Medium, Large }

	public enum StackOrientation { Vertical, Horizontal }

	public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

	public enum SelectionMode { None, Single, Multiple }

	public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

	public enum EditorAutoSizeOption { Disabled, TextChanges }

	public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }
}

// namespaces the app imports, with nothing in them that it uses
namespace Microsoft.Maui.Controls.Platform
{
	static class Namespace { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific
{
	static class Namespace { }
}

namespace Microsoft.Maui.Controls.Xaml
{
	static class Namespace { }
}
