// Plain stand-in of MAUI Controls' views (VisualElement, View, Label, Entry, Editor, Button, Switch, Image, ContentView, Frame, Border, ScrollView, RefreshView ...): values kept, events raised, nothing drawn.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
	public interface IAnimatable
	{
	}

	public class VisualElement : Element, IView, IAnimatable
	{
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public bool IsVisible { get => Get(true); set => Set(value); }
		public double Opacity { get => Get(1d); set => Set(value); }
		public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
		public double WidthRequest { get => Get(-1d); set => Set(value); }
		public double HeightRequest { get => Get(-1d); set => Set(value); }
		public double MinimumWidthRequest { get => Get(-1d); set => Set(value); }
		public double MinimumHeightRequest { get => Get(-1d); set => Set(value); }
		public double Rotation { get => Get(0d); set => Set(value); }
		public double Scale { get => Get(1d); set => Set(value); }
		public double TranslationX { get => Get(0d); set => Set(value); }
		public double TranslationY { get => Get(0d); set => Set(value); }
		public double Width { get => Get(-1d); private set => Set(value); }
		public double Height { get => Get(-1d); private set => Set(value); }

		public event EventHandler SizeChanged;

		/// <summary>Gives the element its size (the host does this for the page; nothing else is laid out).</summary>
		public void Layout(Rect bounds)
		{
			if (bounds.Width == Width && bounds.Height == Height) return;
			Width = bounds.Width;
			Height = bounds.Height;
			SizeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Always reports success and changes nothing: no Focused event is raised and there is no
		/// IsFocused, whereas MAUI's Focus raises Focused when the element takes focus.
		/// </summary>
		public bool Focus() => true;

		public void Unfocus() { }

		protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new(new Size(WidthRequest, HeightRequest));
	}

	public class View : VisualElement
	{
		readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new();

		public View()
		{
			_gestureRecognizers.CollectionChanged += (s, e) =>
			{
				foreach (var item in e.NewItems ?? Array.Empty<object>()) Adopt(item);
			};
		}

		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;
		public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
		public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
		public Thickness Margin { get => Get<Thickness>(); set => Set(value); }

		/// <summary>Host: a finger tap on this view. The nearest view up the parent chain that has tap recognizers runs them (Command, then Tapped); false if none or it is disabled.</summary>
		public bool SendTap()
		{
			for (var element = (Element)this; element != null; element = element.Parent)
			{
				if (element is not View view) continue;
				var taps = view._gestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (taps.Count == 0) continue;
				if (!view.IsEnabled) return false;
				taps.ForEach(tap => tap.SendTapped(view));
				return true;
			}
			return false;
		}

		/// <summary>Host: drags this view onto <paramref name="target"/>; DragStarting, Drop (with the drag's DataPackage) and DropCompleted fire.</summary>
		public bool SendDragDrop(View target)
		{
			var drag = _gestureRecognizers.OfType<DragGestureRecognizer>().FirstOrDefault(g => g.CanDrag);
			var drop = target._gestureRecognizers.OfType<DropGestureRecognizer>().FirstOrDefault(g => g.AllowDrop);
			if (drag == null || drop == null) return false;
			var data = drag.SendDragStarting();
			if (data == null) return false;
			drop.SendDrop(data);
			drag.SendDropCompleted();
			return true;
		}
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => Get<Color>(); set => Set(value); }
		public double FontSize { get => Get(14d); set => Set(value); }
		public string FontFamily { get => Get<string>(); set => Set(value); }
		public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
		public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
		public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
		public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
		public int MaxLines { get => Get(-1); set => Set(value); }
		public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
		public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
	}

	public class TextChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Only the new text travels here; MAUI's TextChangedEventArgs also carries OldTextValue.
		/// </summary>
		public TextChangedEventArgs(string newTextValue) => NewTextValue = newTextValue;

		public string NewTextValue { get; }
	}

	public class InputView : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => Get<Color>(); set => Set(value); }
		public double FontSize { get => Get(14d); set => Set(value); }
		public string Placeholder { get => Get<string>(); set => Set(value); }
		public Color PlaceholderColor { get => Get<Color>(); set => Set(value); }
		public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
		public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
	}

	public class Entry : InputView
	{
		public bool IsPassword { get => Get(false); set => Set(value); }

		/// <summary>
		/// Nothing in this stub raises Completed; in MAUI the platform raises it when the user
		/// finishes the entry with the return key.
		/// </summary>
		public event EventHandler Completed;
	}

	public class Editor : InputView
	{
		public EditorAutoSizeOption AutoSize { get => Get<EditorAutoSizeOption>(); set => Set(value); }
	}

	public class Button : View
	{
		public string Text { get => Get<string>(); set => Set(value); }
		/// <summary>
		/// A plain value here: CanExecute does not drive IsEnabled and CanExecuteChanged is not
		/// watched, unlike MAUI, which disables a button whose command cannot execute.
		/// </summary>
		public ICommand Command { get => Get<ICommand>(); set => Set(value); }

		public event EventHandler Clicked;

		/// <summary>Host: a click on an enabled button runs Command and raises Clicked.</summary>
		public void SendClicked()
		{
			if (!IsEnabled) return;
			if (Command?.CanExecute(null) == true) Command.Execute(null);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value) => Value = value;

		public bool Value { get; }
	}

	public class Switch : View
	{
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

		public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

		public event EventHandler<ToggledEventArgs> Toggled;
	}

	public class ActivityIndicator : View
	{
		public bool IsRunning { get => Get(false); set => Set(value); }
	}

	public class BoxView : View
	{
	}

	public class Picker : View
	{
		public IList<string> Items { get; } = new List<string>();
		/// <summary>
		/// Any index is stored as given; MAUI coerces SelectedIndex into the range -1 to
		/// Items.Count - 1 and raises SelectedIndexChanged.
		/// </summary>
		public int SelectedIndex { get => Get(-1); set => Set(value); }
	}

	public abstract class ImageSource : Element
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
		public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };

		/// <summary>
		/// Every string becomes a FileImageSource here, web addresses included; MAUI turns an
		/// absolute URI that is not a file URI into a UriImageSource.
		/// </summary>
		public static implicit operator ImageSource(string source) => FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public string File { get; set; }
	}

	public sealed class StreamImageSource : ImageSource
	{
		public Func<Stream> Stream { get; set; }
	}

	public class Image : View
	{
		public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
		public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
	}

	public abstract class Brush : Element
	{
		public static implicit operator Brush(Color color) => new SolidColorBrush { Color = color };
	}

	public class SolidColorBrush : Brush
	{
		public Color Color { get; set; }
	}

	public class Border : View
	{
		public View Content { get => Get<View>(); set => SetChild(value); }
		public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
		public Brush Stroke { get => Get<Brush>(); set => Set(value); }
		public IShape StrokeShape { get => Get<IShape>(); set => Set(value); }
		public double StrokeThickness { get => Get(1d); set => Set(value); }

		internal override IEnumerable<Element> Kids() => [Content];
	}

	public class ContentView : Compatibility.Layout
	{
		public View Content { get => Get<View>(); set => SetChild(value); }

		internal override IEnumerable<Element> Kids() => [Content];
	}

	public class Frame : ContentView
	{
		public Color BorderColor { get => Get<Color>(); set => Set(value); }
		public float CornerRadius { get => Get(-1f); set => Set(value); }
		public bool HasShadow { get => Get(true); set => Set(value); }
	}

	public class ScrollView : Compatibility.Layout
	{
		public View Content { get => Get<View>(); set => SetChild(value); }
		public ScrollOrientation Orientation { get => Get<ScrollOrientation>(); set => Set(value); }

		internal override IEnumerable<Element> Kids() => [Content];

		/// <summary>
		/// Completes at once; nothing scrolls and no Scrolled event is raised, unlike MAUI's
		/// ScrollView.
		/// </summary>
		public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
	}

	public class RefreshView : ContentView
	{
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
			propertyChanged: (b, o, n) =>
			{
				var command = ((RefreshView)b).Command;
				if ((bool)n && command?.CanExecute(null) == true) command.Execute(null);
			});

		/// <summary>Setting it to true (the host's pull-to-refresh) runs Command.</summary>
		public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
		public ICommand Command { get => Get<ICommand>(); set => Set(value); }
	}

	public class Effect
	{
	}

	public class RoutingEffect : Effect
	{
		/// <summary>
		/// The effect id is ignored, so no platform effect is resolved or attached, unlike MAUI's
		/// RoutingEffect.
		/// </summary>
		protected RoutingEffect(string effectId) { }
	}
}

namespace Microsoft.Maui.Controls.Compatibility
{
	public abstract class Layout : View
	{
		public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
		public bool IsClippedToBounds { get => Get(false); set => Set(value); }
	}
}

namespace Microsoft.Maui.Controls.Shapes
{
	public abstract class Shape : View, IShape
	{
	}

	public sealed class RoundRectangle : Shape
	{
		public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
	}
}
