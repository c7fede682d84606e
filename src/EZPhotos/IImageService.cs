/*
 * Declares the photo-capture contract that the Android ImageService implements.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace EZPhotos;

public interface IImageService
{
    Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null);
}
