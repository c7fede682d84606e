using SkiaSharp;

namespace LansaVo;

public static class Images {
	/// <summary> Shown in place of a photo that cannot be had: a blank grey JPEG, made at first use </summary>
	public static class MissingImage {
		private static byte[] _bytes;
		/// <summary>
		/// Created on first use and then reused, so every caller shares one array and a write to it
		/// affects all of them.
		/// </summary>
		public static byte[] Bytes => _bytes ??= Create();

		private static byte[] Create() {
			using var bitmap = new SKBitmap(80, 80);
			bitmap.Erase(SKColors.LightGray);
			return ImageUtils.BitmapToJPEG(bitmap, 90);
		}
	}
}
