// Plain stand-in of MAUI's bindable core: BindableObject, BindableProperty, path bindings, Element and the visual tree.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui
{
	/// <summary>
	/// Imitates MAUI's bindable core with a path binding that walks properties by reflection and
	/// has no converters, string formats or indexers. A child takes its parent's BindingContext
	/// when it is parented, or when that context changes, unless its own was set.
	/// </summary>
	public interface IView
	{
	}

	public interface IVisualTreeElement
	{
		IReadOnlyList<IVisualTreeElement> GetVisualChildren();
		IVisualTreeElement GetVisualParent();
	}

	public static class VisualTreeElementExtensions
	{
		/// <summary>The element and everything below it, depth first, in child order.</summary>
		public static IReadOnlyCollection<IVisualTreeElement> GetVisualTreeDescendants(this IVisualTreeElement element)
		{
			var list = new List<IVisualTreeElement> { element };
			foreach (var child in element.GetVisualChildren())
				list.AddRange(child.GetVisualTreeDescendants());
			return list;
		}
	}

	public interface IMauiContext
	{
		IServiceProvider Services { get; }
	}

	public interface IElementHandler
	{
		IMauiContext MauiContext { get; }
	}

	public class MauiContext : IMauiContext
	{
		public MauiContext(IServiceProvider services) => Services = services;
		public IServiceProvider Services { get; }
	}

	sealed class ElementHandler : IElementHandler
	{
		public IMauiContext MauiContext { get; init; }
	}
}

namespace Microsoft.Maui.Controls
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

	public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

	public sealed class BindableProperty
	{
		internal ValidateValueDelegate Validate;
		internal BindingPropertyChangedDelegate Changed;

		public string PropertyName { get; private init; }
		public Type ReturnType { get; private init; }
		public object DefaultValue { get; private init; }
		public BindingMode DefaultBindingMode { get; private init; }

		/// <summary>
		/// declaringType is ignored here, and there are no coerceValue, propertyChanging or
		/// defaultValueCreator parameters as in MAUI's Create.
		/// </summary>
		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null) => new()
		{
			PropertyName = propertyName, ReturnType = returnType, DefaultBindingMode = defaultBindingMode,
			DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
			Validate = validateValue, Changed = propertyChanged,
		};

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
			=> Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		readonly Dictionary<object, object> _values = new();
		readonly Dictionary<BindableProperty, PathBinding> _bindings = new();
		object _context;
		bool _contextSet;

		public event PropertyChangedEventHandler PropertyChanged;

		public object BindingContext
		{
			get => _context;
			set { _contextSet = true; SetContext(value); }
		}

		internal void Inherit(object context)
		{
			if (!_contextSet) SetContext(context);
		}

		void SetContext(object value)
		{
			if (ReferenceEquals(value, _context)) return;
			_context = value;
			foreach (var binding in _bindings.Values.ToList()) binding.Attach();
			OnBindingContextChanged();
			OnPropertyChanged(nameof(BindingContext));
		}

		protected virtual void OnBindingContextChanged() { }

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		public object GetValue(BindableProperty property) => _values.TryGetValue(property, out var value) ? value : property.DefaultValue;

		public void SetValue(BindableProperty property, object value)
		{
			if (property.Validate != null && !property.Validate(this, value))
				throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
			var old = GetValue(property);
			if (Equals(old, value)) return;
			_values[property] = value;
			OnPropertyChanged(property.PropertyName);
			property.Changed?.Invoke(this, old, value);
			if (_bindings.TryGetValue(property, out var binding)) binding.Push(value);
		}

		/// <summary>Binds the property to a property path of the BindingContext (the instance form of MAUI's extension method).</summary>
		public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
		{
			if (_bindings.Remove(targetProperty, out var old)) old.Detach();
			var binding = _bindings[targetProperty] = new PathBinding(this, targetProperty, path, mode == BindingMode.Default ? targetProperty.DefaultBindingMode : mode);
			binding.Attach();
		}

		// plain properties that still raise PropertyChanged
		internal T Get<T>(T fallback = default, [CallerMemberName] string name = null) => _values.TryGetValue(name, out var value) ? (T)value : fallback;

		internal void Set<T>(T value, [CallerMemberName] string name = null)
		{
			if (_values.TryGetValue(name, out var old) && Equals(old, value)) return;
			_values[name] = value;
			OnPropertyChanged(name);
		}
	}

	sealed class PathBinding
	{
		readonly BindableObject _target;
		readonly BindableProperty _property;
		readonly string[] _path;
		readonly BindingMode _mode;
		INotifyPropertyChanged _source;
		bool _pulling;

		public PathBinding(BindableObject target, BindableProperty property, string path, BindingMode mode)
		{
			_target = target;
			_property = property;
			_path = (path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries);
			_mode = mode;
		}

		public void Attach()
		{
			Detach();
			_source = _target.BindingContext as INotifyPropertyChanged;
			if (_source != null && _mode is BindingMode.OneWay or BindingMode.TwoWay) _source.PropertyChanged += HandleSourceChanged;
			if (_mode == BindingMode.OneWayToSource) Push(_target.GetValue(_property));
			else Pull();
		}

		public void Detach()
		{
			if (_source != null) _source.PropertyChanged -= HandleSourceChanged;
			_source = null;
		}

		void HandleSourceChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of the first property on the path re-reads the value; MAUI also
			// follows changes on each object further along the path.
			if (string.IsNullOrEmpty(e.PropertyName) || _path.Length == 0 || e.PropertyName == _path[0]) Pull();
		}

		void Pull()
		{
			object value = _target.BindingContext;
			foreach (var name in _path) value = value?.GetType().GetProperty(name)?.GetValue(value);
			_pulling = true;
			try { _target.SetValue(_property, Convert(value, _property.ReturnType) ?? _property.DefaultValue); }
			finally { _pulling = false; }
		}

		public void Push(object value)
		{
			if (_pulling || _path.Length == 0 || _mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
			object owner = _target.BindingContext;
			foreach (var name in _path[..^1]) owner = owner?.GetType().GetProperty(name)?.GetValue(owner);
			var property = owner?.GetType().GetProperty(_path[^1]);
			if (property?.CanWrite == true) property.SetValue(owner, Convert(value, property.PropertyType));
		}

		static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			if (type == typeof(string)) return value.ToString();
			try { return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type); }
			catch (Exception) { return null; }
		}
	}

	public abstract class Element : BindableObject, IVisualTreeElement
	{
		Element _parent;

		public Element Parent
		{
			get => _parent;
			set
			{
				if (_parent == value) return;
				_parent = value;
				if (value != null) Inherit(value.BindingContext);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// This is plain storage here; MAUI's setter also connects the new handler and disconnects
		/// the old one.
		/// </summary>
		public IElementHandler Handler { get; set; }

		internal virtual IEnumerable<Element> Kids() => [];

		public IReadOnlyList<IVisualTreeElement> GetVisualChildren() => Kids().Where(c => c != null).ToList();

		public IVisualTreeElement GetVisualParent() => Parent;

		protected override void OnBindingContextChanged()
		{
			foreach (var child in Kids()) child?.Inherit(BindingContext);
			base.OnBindingContextChanged();
		}

		internal void Adopt(object child)
		{
			if (child is Element element) element.Parent = this;
		}

		internal void Release(object child)
		{
			if (child is Element element && element.Parent == this) element.Parent = null;
		}

		// single-child containers (ContentView, ScrollView, Border, ContentPage, ViewCell)
		internal void SetChild<T>(T child, [CallerMemberName] string name = null) where T : Element
		{
			var old = Get<T>(null, name);
			if (old == child) return;
			Release(old);
			Set(child, name);
			Adopt(child);
		}
	}
}
