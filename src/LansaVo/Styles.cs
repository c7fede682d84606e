/*
 * Defines the colour themes and the font-size helpers, and keeps views in step with the current
 * theme. CurrentThemeName switches between the three built-in themes by name, and ColorProvider
 * conversions and view refreshes read CurrentTheme. Views implementing IStyleable register through
 * RegisterStylable and are held by weak references, so the registry does not keep them alive. The
 * RefreshStyles overloads reapply the theme either to every living registered view or to the
 * styleables in one visual tree.
 */
using LansaVo.Interfaces;
using System.Dynamic;
using Color = Microsoft.Maui.Graphics.Color;

namespace LansaVo
{
	public static class Styles
	{
		/// <summary>
		/// A class holding a color or function that takes in a theme and returns a color.
		/// </summary>
		public class ColorProvider
		{
			public Color Color;
			public Func<Theme, Color> ColorFunc;

			public static implicit operator ColorProvider(Color value) => new(value);
			/// <summary>
			/// Resolves the colour at conversion time. ColorFunc is called with the theme that is
			/// current at that moment; otherwise the fixed Color is used, and white if neither is
			/// set. Converting again after a theme switch can therefore give a different colour.
			/// </summary>
			public static implicit operator Color(ColorProvider value)
			{
				if (value.ColorFunc != null)
					return value.ColorFunc(CurrentTheme);
				if (value.Color != null)
					return value.Color;
				return Colors.White;
			}

			public ColorProvider(Color color) { Color = color; }
			/// <summary>
			/// Wraps a theme-independent function by ignoring the theme argument. It is still
			/// re-run on each conversion.
			/// </summary>
			public ColorProvider(Func<Color> colorFunc) { ColorFunc = (theme) => colorFunc?.Invoke(); }
			public ColorProvider(Func<Theme, Color> colorFunc) { ColorFunc = colorFunc; }
		}

		/// <summary>
		/// Looks the name up exactly among Themes. An unknown name throws and leaves CurrentTheme
		/// unchanged; this setter is the only place that changes CurrentTheme.
		/// </summary>
		public static string CurrentThemeName { get => CurrentTheme.Name; set => CurrentTheme = Themes.Find(t => t.Name == value) ?? throw new("Theme with name \"" + value + "\" does not exist"); }

		/// <summary>
		/// A theme, containing all the named colors in the theme, e.g. color of the background, primary color, text color, etc.
		/// </summary>
		public class Theme
		{
			public bool IsDark = false;
			public string Name;
			public Color BackgroundColor;
			public Color PrimaryColor;
			public Color SecondaryColor;
			public Color TextColor;
			public Color Greenbar;

			public Color PenaltySectionColor;

			/// <summary>
			/// Derived colours are functions run on every property read, so they follow later
			/// changes to fields such as TextColor. Reading one whose function is null throws.
			/// </summary>
			public Func<Theme, Color> BorderColorFunc;
			public Color BorderColor => BorderColorFunc(this);

			public Func<Theme, Color> TableFooterColorFunc;
			public Color TableFooterColor => TableFooterColorFunc(this);

			public Func<Theme, Color> TableHeaderColorFunc;
			public Color TableHeaderColor => TableHeaderColorFunc(this);

			public Func<Theme, Color> TableRowColorFunc;
			public Color TableRowColor => TableRowColorFunc(this);

			public Func<Theme, Color> TableRowShade1ColorFunc;
			public Color TableRowShade1Color => TableRowShade1ColorFunc(this);

			public Func<Theme, Color> TableSelectedColorFunc;
			public Color TableSelectedColor => TableSelectedColorFunc(this);

			//cross and custom colours
			public Color AlternatePartsAvailableAlert = Color.FromArgb("#ffa500");
			public Color AlternatePartsAvailableAlertText = Colors.White;
			public Color CrossBarcodeScannerNotConnected = Color.FromArgb("#ff0000");
			public Color EZTransferActionBar = Color.FromArgb("#ffa500");
			public Color EZUnloadActionBar = Color.FromArgb("#0000ff");
			public Color InterchangeCodeHighlight = Color.FromArgb("#00FF00");
			public Color InterchangeCodeHighlightText = Colors.Black;
			public Color OverloadScanningActionBar = Color.FromArgb("#008000");
			public Color PreloadScanningActionBar = Color.FromArgb("#00bfff");
			public Color PreloadedShipmentsActionBar = Color.FromArgb("#0099ff");
		}

		/// <summary>
		/// The border is TextColor at alpha 0.1; for example, #f0f0f0 gives the same RGB at 10%
		/// opacity. Greenbar is the background lightened by 0.1 luminosity.
		/// </summary>
		private static readonly Theme Dark = new()
		{
			Name = "Dark",
			BackgroundColor = Color.FromArgb("#303030"),
			BorderColorFunc = (theme) => new(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.1f),
			Greenbar = (Color.FromArgb("#303030")).AddLuminosity(0.1f),
			PenaltySectionColor = Color.FromArgb("#D76C0F"),
			IsDark = true,
			PrimaryColor = Color.FromArgb("#262626"),
			SecondaryColor = Color.FromArgb("#212121"),
			TableFooterColorFunc = (theme) => theme.SecondaryColor,
			TableHeaderColorFunc = (theme) => theme.SecondaryColor,
			TableRowColorFunc = (theme) => theme.PrimaryColor,
			TableRowShade1ColorFunc = (theme) => theme.PrimaryColor.AddLuminosity(-0.05f),
			TableSelectedColorFunc = (theme) => Color.FromArgb("#3d6c82"),
			TextColor = Color.FromArgb("#f0f0f0"),
		};
		/// <summary>
		/// Overrides some of the alert and highlight defaults declared in Theme. The others keep
		/// those defaults.
		/// </summary>
		private static readonly Theme Dracula = new()
		{
			Name = "Dracula",
			AlternatePartsAvailableAlert = Color.FromArgb("#ffb86c"),
			AlternatePartsAvailableAlertText = Color.FromArgb("#f8f8f2"),
			BackgroundColor = Color.FromArgb("#282a36"),
			BorderColorFunc = (theme) => new(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.1f),
			CrossBarcodeScannerNotConnected = Color.FromArgb("#ff5555"),
			Greenbar = (Color.FromArgb("#282a36")).AddLuminosity(0.1f),
			PenaltySectionColor = Color.FromArgb("#FFB86C"),
			InterchangeCodeHighlight = Color.FromArgb("#50fa7b"),
			IsDark = true,
			PrimaryColor = Color.FromArgb("#6272a4"),
			SecondaryColor = Color.FromArgb("#44475a"),
			TableFooterColorFunc = (theme) => theme.PrimaryColor,
			TableHeaderColorFunc = (theme) => theme.PrimaryColor,
			TableRowColorFunc = (theme) => theme.SecondaryColor,
			TableRowShade1ColorFunc = (theme) => theme.SecondaryColor.AddLuminosity(-0.05f),
			TableSelectedColorFunc = (theme) => Color.FromArgb("#bd93f9"),
			TextColor = Color.FromArgb("#f8f8f2"),
		};
		/// <summary>
		/// Uses a stronger border alpha of 0.25 and a darker row shade of -0.1 than the dark theme.
		/// </summary>
		private static readonly Theme Light = new()
		{
			Name = "Light",
			BackgroundColor = Color.FromArgb("#f0f0f0"),
			BorderColorFunc = (theme) => new(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.25f),
			Greenbar = (Color.FromArgb("#f0f0f0")).AddLuminosity(0.05f),
			PenaltySectionColor = Color.FromArgb("#FFE4B5"),
			IsDark = false,
			PrimaryColor = Color.FromArgb("#d8d8d8"),
			SecondaryColor = Color.FromArgb("#cbcbcb"),
			TableFooterColorFunc = (theme) => theme.SecondaryColor,
			TableHeaderColorFunc = (theme) => theme.SecondaryColor,
			TableRowColorFunc = (theme) => theme.PrimaryColor,
			TableRowShade1ColorFunc = (theme) => theme.PrimaryColor.AddLuminosity(-0.1f),
			TableSelectedColorFunc = (theme) => Color.FromArgb("#b6c8d0"),
			TextColor = Color.FromArgb("#202020"),
		};

		public static List<Theme> Themes = new() { Dark, Dracula, Light };

		/// <summary>
		/// The current theme being used.
		/// </summary>
		public static Theme CurrentTheme { get; private set; } = Light;

		public static class ThemeNames
		{
			public const string Dark = "Dark";
			public const string Dracula = "Dracula";
			public const string Light = "Light";
		}

		/// <summary>
		/// The size helpers pick a larger named size on tablets. For example, ContentFontSize gives
		/// Medium on a tablet and Small elsewhere, while ButtonFontSize goes from Small to Large.
		/// </summary>
		public static double HeaderFontSize(Type targetElementType) => Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Medium, targetElementType);
		public static double ContentFontSize(Type targetElementType) => Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Medium : NamedSize.Small, targetElementType);
		public static double SmallContentFontSize(Type targetElementType) => Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Small : NamedSize.Micro, targetElementType);
		public static double ButtonFontSize(Type targetElementType) => Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Small, targetElementType);


		/// <summary>
		/// Registration order is kept and sets the refresh order within a visual tree. An entry
		/// becomes dead once its view has been collected.
		/// </summary>
		private static readonly List<WeakReference> _styleables = [];

		/// <summary>
		/// Applies the current theme to one styleable, whether or not it is registered.
		/// </summary>
		public static void RefreshStyle(IStyleable styleable) => styleable.RefreshStyles(CurrentTheme);
		public static void RefreshStyles()
		{
			// Iterates a copy because dead entries are removed from the list during the loop.
			foreach (var reference in _styleables.ToList())
			{
				if (!reference.IsAlive)
				{
					_styleables.Remove(reference);
					continue;
				}

				((IStyleable)reference.Target).RefreshStyles(CurrentTheme);
			}
		}

		/// <summary>
		/// Refreshes only the IStyleable views inside visualElement. Each one is keyed by its index
		/// in _styleables, which is -1 if it is unregistered. Sorting puts unregistered views
		/// first, then registered ones oldest first; for example, indexes 3, -1 and 0 refresh in
		/// the order -1, 0, 3.
		/// </summary>
		public static void RefreshStyles(VisualElement visualElement)
		{
			List<WeakReference> deadStyleablesReferences = [];
			Dictionary<IStyleable, int> styleableDict = [];

			visualElement.EachView((ve) =>
			{
				if (ve is IStyleable styleable)
				{
					// The scan stops at the first match, so only the dead entries before it are
					// collected. The same dead entry can be collected more than once, and the
					// later Remove simply finds nothing the second time.
					var weakStyleIndex = _styleables.FindIndex((other) => {
						if (!other.IsAlive)
						{
							deadStyleablesReferences.Add(other);
							return false;
						}
						return other.Target == styleable;
					});
					// Add throws if the walk reaches the same styleable twice.
					styleableDict.Add(styleable, weakStyleIndex);
				}
			});

			foreach (var reference in deadStyleablesReferences)
			{
				_styleables.Remove(reference);
			}

			var styleables = styleableDict.Keys.ToList();
			styleables.Sort((a, b) => styleableDict[a].CompareTo(styleableDict[b]));

			foreach (IStyleable styleable in styleables)
			{
				styleable.RefreshStyles(CurrentTheme);
			}
		}

		/// <summary>
		/// Re-registering an object drops its old entry and appends a new one. The object therefore
		/// appears once and moves to the end of the refresh order.
		/// </summary>
		public static void RegisterStylable(IStyleable stylable)
		{
			var old = _styleables.Find((i) => i.Target == stylable);
			if (old != null)
				_styleables.Remove(old);
			_styleables.Add(new(stylable));
		}
	}
}
