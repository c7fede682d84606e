// Stand-in for Java.Util.UUID and the Java.IO readers (Mono.Android): character readers over a System.IO.Stream.
using System.Text;

namespace Java.Util
{
	public sealed class UUID
	{
		internal readonly Guid Guid;

		UUID(Guid guid)
		{
			Guid = guid;
		}

		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public override string ToString() => Guid.ToString();
	}
}

namespace Java.IO
{
	public class IOException : Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public abstract class Reader
	{
		/// <summary>True when a read will not block.</summary>
		public abstract bool Ready();

		/// <summary>Reads at least one char into cbuf (waiting for it); -1 at the end of the stream.</summary>
		public abstract Task<int> ReadAsync(char[] cbuf);
	}

	public class InputStreamReader : Reader
	{
		readonly Stream _in;
		readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

		public InputStreamReader(Stream @in)
		{
			_in = @in;
		}

		public override bool Ready() => _in is Android.Bluetooth.SocketStream socket ? socket.Available > 0 : _in.CanSeek && _in.Position < _in.Length;

		public override async Task<int> ReadAsync(char[] cbuf)
		{
			var bytes = new byte[cbuf.Length];
			int chars = 0;
			while (chars == 0)
			{
				int n = await _in.ReadAsync(bytes, 0, bytes.Length);
				if (n == 0)
				{
					return -1;
				}
				chars = _decoder.GetChars(bytes, 0, n, cbuf, 0);
			}
			return chars;
		}
	}

	public class BufferedReader : Reader
	{
		readonly Reader _in;

		public BufferedReader(Reader @in)
		{
			_in = @in;
		}

		public override bool Ready() => _in.Ready();

		/// <summary>
		/// There is no buffering here: every read goes straight to the wrapped reader.
		/// </summary>
		public override Task<int> ReadAsync(char[] cbuf) => _in.ReadAsync(cbuf);
	}
}
