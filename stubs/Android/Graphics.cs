// Stand-in for Android.Graphics (Mono.Android) and AndroidX.ExifInterface.Media (Xamarin.AndroidX.ExifInterface): decode, transform, JPEG encode and EXIF orientation through SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : IDisposable
	{
		internal readonly SKBitmap Sk;

		internal Bitmap(SKBitmap sk)
		{
			Sk = sk;
		}

		public int Width => Sk.Width;

		public int Height => Sk.Height;

		/// <summary>The (x, y, width, height) part of source drawn through m; the result is as large as the transformed part's bounds.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			// Unlike Android, a part outside the source is not rejected, and the result is always
			// a new bitmap.
			var matrix = m?.Sk ?? SKMatrix.Identity;
			var dest = SKRect.Create(width, height);
			var bounds = matrix.MapRect(dest);
			var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Sk.ColorType, source.Sk.AlphaType);
			using (var canvas = new SKCanvas(result))
			using (var image = SKImage.FromBitmap(source.Sk))
			{
				canvas.Clear();
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(matrix);
				var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : SKSamplingOptions.Default;
				canvas.DrawImage(image, SKRect.Create(x, y, width, height), dest, sampling, null);
			}
			return new Bitmap(result);
		}

		public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Sk.Encode(stream, format.Format, quality));

		public void Dispose() => Sk.Dispose();

		public sealed class CompressFormat
		{
			public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

			internal readonly SKEncodedImageFormat Format;

			CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}
		}
	}

	public static class BitmapFactory
	{
		/// <summary>The pixels as stored (EXIF orientation not applied); null if the stream is no image.</summary>
		public static async Task<Bitmap> DecodeStreamAsync(Stream stream)
		{
			var buffer = new MemoryStream();
			await stream.CopyToAsync(buffer);
			var sk = SKBitmap.Decode(buffer.ToArray());
			return sk == null ? null : new Bitmap(sk);
		}
	}

	public class Matrix
	{
		internal SKMatrix Sk = SKMatrix.Identity;

		public bool PostScale(float sx, float sy)
		{
			Sk = Sk.PostConcat(SKMatrix.CreateScale(sx, sy));
			return true;
		}

		public bool PostRotate(float degrees)
		{
			Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
			return true;
		}
	}
}

namespace AndroidX.ExifInterface.Media
{
	public class ExifInterface : IDisposable
	{
		readonly string _orientation;

		public ExifInterface(Stream stream)
		{
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			using var data = SKData.CreateCopy(buffer.ToArray());
			using var codec = SKCodec.Create(data);
			// This gives "1" when the image has no EXIF data, where Android gives null.
			_orientation = codec == null ? null : ((int)codec.EncodedOrigin).ToString();
		}

		/// <summary>Only "Orientation" (1-8, from the codec's origin) is read.</summary>
		public string GetAttribute(string tag) => tag == "Orientation" ? _orientation : null;

		public void Dispose()
		{
		}
	}
}
