// Plain stand-in of MAUI Controls' gestures and commands: tap, drag and drop recognizers (raised by the host through View.SendTap / View.SendDragDrop), DataPackage, Command.
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
	/// <summary>
	/// Imitates MAUI's gesture and command types. The host raises taps, drags and drops, and the
	/// recognizers pass them on to the app's handlers.
	/// </summary>
	public interface IGestureRecognizer
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
	}

	/// <summary>
	/// This carries nothing here; MAUI's TappedEventArgs exposes the recognizer's CommandParameter
	/// as Parameter.
	/// </summary>
	public class TappedEventArgs : EventArgs
	{
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public ICommand Command { get => Get<ICommand>(); set => Set(value); }
		public object CommandParameter { get => Get<object>(); set => Set(value); }

		public event EventHandler<TappedEventArgs> Tapped;

		/// <summary>Host: a tap on <paramref name="sender"/>, the view holding this recognizer.</summary>
		public void SendTapped(View sender)
		{
			if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
			Tapped?.Invoke(sender, new TappedEventArgs());
		}
	}

	public class DataPackagePropertySet
	{
		readonly Dictionary<string, object> _values = new();

		public object this[string key] { get => _values[key]; set => _values[key] = value; }
	}

	public class DataPackagePropertySetView
	{
		readonly DataPackagePropertySet _set;

		internal DataPackagePropertySetView(DataPackagePropertySet set) => _set = set;

		public object this[string key] => _set[key];
	}

	public class DataPackage
	{
		public DataPackagePropertySet Properties { get; } = new();
		public DataPackageView View => new(this);
	}

	public class DataPackageView
	{
		internal DataPackageView(DataPackage package) => Properties = new(package.Properties);

		public DataPackagePropertySetView Properties { get; }
	}

	public class DragStartingEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
		public DataPackage Data { get; } = new();
	}

	public class DropCompletedEventArgs : EventArgs
	{
	}

	public class DropEventArgs
	{
		public DropEventArgs(DataPackageView view) => Data = view;

		public DataPackageView Data { get; }
		public bool Handled { get; set; }
	}

	public class DragGestureRecognizer : GestureRecognizer
	{
		/// <summary>
		/// CanDrag and AllowDrop are plain properties here, not bindable properties as in MAUI.
		/// </summary>
		public bool CanDrag { get; set; } = true;

		public event EventHandler<DragStartingEventArgs> DragStarting;
		public event EventHandler<DropCompletedEventArgs> DropCompleted;

		internal DataPackage SendDragStarting()
		{
			var args = new DragStartingEventArgs();
			DragStarting?.Invoke(this, args);
			return args.Cancel ? null : args.Data;
		}

		internal void SendDropCompleted() => DropCompleted?.Invoke(this, new DropCompletedEventArgs());
	}

	public class DropGestureRecognizer : GestureRecognizer
	{
		public bool AllowDrop { get; set; } = true;

		public event EventHandler<DropEventArgs> Drop;

		internal void SendDrop(DataPackage data) => Drop?.Invoke(this, new DropEventArgs(data.View));
	}

	public class Command : ICommand
	{
		readonly Action _execute;

		public Command(Action execute) => _execute = execute;

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => _execute();
	}
}
