// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): the network state of Essentials' Connectivity, as IsConnected and ConnectivityChanged.
using Microsoft.Maui.Networking;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public class ConnectivityChangedEventArgs : EventArgs
	{
		public bool IsConnected { get; set; }
	}

	public class ConnectivityImplementation
	{
		internal ConnectivityImplementation()
		{
			Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += (sender, e) =>
				ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.NetworkAccess == NetworkAccess.Internet });
		}

		public bool IsConnected => Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
	}
}

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		static readonly Lazy<ConnectivityImplementation> _current = new Lazy<ConnectivityImplementation>(() => new ConnectivityImplementation());

		/// <summary>
		/// This gives a concrete class with only IsConnected and ConnectivityChanged, unlike the
		/// plugin, whose Current is an IConnectivity that also offers reachability checks and
		/// connection types.
		/// </summary>
		public static ConnectivityImplementation Current => _current.Value;
	}
}
