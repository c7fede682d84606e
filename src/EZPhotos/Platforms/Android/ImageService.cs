/*
 * Captures a photo with MediaPicker and returns null when no photo comes back. Otherwise it reads
 * the EXIF orientation from the captured stream, rewinds, and decodes the bitmap. It then scales
 * the bitmap to at most 1080 pixels high, applies the matching rotation, and writes a quality-85
 * JPEG under a new name in the cache directory, returned as a FileResult.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using AndroidX.ExifInterface.Media;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Path = System.IO.Path;
using File = System.IO.File;
using Math = System.Math;

namespace EZPhotos.Platforms.Android;

public class ImageService : IImageService
{
    public async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
    {
        var pickerResult = await MediaPicker.Default.CapturePhotoAsync(options);

        if (pickerResult is null)
            return null;

        await using var inStream = await pickerResult.OpenReadAsync();
            inStream.Position = 0;
            var imageOrientation = this.GetImageOrientation(inStream);
        // Reading EXIF advances the stream, so it is rewound before decoding.
        inStream.Position = 0;
        using var bitmap = await BitmapFactory.DecodeStreamAsync(inStream);
        Matrix matrix = new Matrix();
        int width = bitmap.Width;
        int height = bitmap.Height;
        // Height is capped at 1080 and width keeps the aspect ratio, multiplying before dividing
        // to limit integer truncation: 4000x3000 gives 1440x1080, while shorter images keep scale
        // 1.
        int targetHeight = Math.Min(height, 1080);
        int targetWidth = width * targetHeight / height;
        matrix.PostScale((float)targetWidth / width, (float)targetHeight / height);

        // Unlisted orientations, including Undefined, keep only the scaling.
        switch (imageOrientation)
        {
            case ImageOrientation.FlipVertical:
            case ImageOrientation.Rotate180:
                matrix.PostRotate(180);
                break;
            case ImageOrientation.Rotate90:
            case ImageOrientation.Transpose:
                matrix.PostRotate(90);
                break;
            case ImageOrientation.Transverse:
            case ImageOrientation.Rotate270:
                matrix.PostRotate(-90);
                break;
        }

        using var transformedBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, width, height, matrix, true);
        using MemoryStream outStream = new MemoryStream();
        await transformedBitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 85, outStream);
        outStream.Position = 0;
        var jpegFilename = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid()}.jpg");
        await File.WriteAllBytesAsync(jpegFilename, outStream.ToArray());
        return new FileResult(jpegFilename);
    }

    ImageOrientation GetImageOrientation(Stream stream)
    {
        var exif = new ExifInterface(stream);
        var orientationString = exif.GetAttribute("Orientation");
        // Enum.Parse accepts the numeric tag text and maps it to the member with that underlying
        // value; a missing tag yields Undefined.
        var imageOrientation = string.IsNullOrEmpty(orientationString) ? ImageOrientation.Undefined : (ImageOrientation)Enum.Parse(typeof(ImageOrientation), orientationString);
        exif.Dispose();
        return imageOrientation;
    }
}
