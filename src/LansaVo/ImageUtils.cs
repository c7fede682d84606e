/*
 * Encodes a SkiaSharp bitmap as JPEG bytes at the given quality.
 */
using SkiaSharp;

namespace LansaVo;

public static class ImageUtils {
	public static byte[] BitmapToJPEG(SKBitmap bitmap, int quality) {
		using SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
		return data.ToArray();
	}
}
