/*
 * Creates Image views that return at once and fill their Source in the background, from a local
 * file, a server download or supplied bytes, tagging each view with UniqueId. The bytes are
 * decoded, scaled to 80 units high at the display density and re-encoded as JPEG on the main
 * thread; null bytes leave the image empty. Downloads for all instances pass through one static
 * queue.
 */
using System.IO;
using System.Threading.Tasks;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace LansaVo.Components;

public class UniqueImage : Image {
    public string UniqueId;

    public Task<byte []> AsyncTaskQueueTask;

	private static readonly AsyncTaskQueue<byte []> _imageAsyncTaskQueue = new AsyncTaskQueue<byte []>();

	private static async Task ApplyBytesToImage(UniqueImage image, byte[] bytes) {
		if (bytes == null) {
			return;
		}

		await Task.Factory.StartNew(async () => {
			await Utils.RunOnMainThread(() => {
				image.Source = GetScaledImageSourceFromBytes(bytes);
			});
		}, TaskCreationOptions.LongRunning);
	}

	/// <summary>
	/// The width keeps the aspect ratio: a 400×200 bitmap on a density-2 display becomes
	/// (80×400/200)×2 = 320 by 80×2 = 160 pixels. The stream factory hands out a fresh MemoryStream
	/// each time the source is read.
	/// </summary>
	private static ImageSource GetScaledImageSourceFromBytes(byte [] bytes) {
		// bytes that are no picture decode to null: the missing image stands in for them
		using (SKBitmap bitmap = SKBitmap.Decode(new MemoryStream(bytes)) ?? SKBitmap.Decode(Images.MissingImage.Bytes)) {
			double density = DeviceDisplay.Current.MainDisplayInfo.Density;
			float HEIGHT_PIXELS = 80;
			int newWidth = (int)(((HEIGHT_PIXELS * bitmap.Width) / bitmap.Height) * density);
			int newHeight = (int)(HEIGHT_PIXELS * density);
			SKImageInfo newImageInfo = new SKImageInfo(newWidth, newHeight);
			using SKBitmap newBitmap = bitmap.Resize(newImageInfo, SKFilterQuality.High);
			bytes = ImageUtils.BitmapToJPEG(newBitmap, 100);

			return ImageSource.FromStream(() => {
				return new MemoryStream(bytes);
			});
		}
	}

	public static UniqueImage FromLocal(string fileName) {
		UniqueImage image = new UniqueImage {
			UniqueId = fileName
		};
        _ = Task.Run(async () => {
			byte [] bytes = await App.CrossStorage.LoadFile(fileName);
			await ApplyBytesToImage(image, bytes);
        });

        return image;
    }

    public static UniqueImage FromLocalOrRemote(string id) {
		string fileName = id; 
		UniqueImage image = new UniqueImage { UniqueId = id };

        async Task LocalOrRemote() {
            byte[] bytes = await App.CrossStorage.LoadFile(fileName);

            // Downloads from the server only when the file is not stored locally; any exception
            // from the queued download shows the missing image instead of leaving the view empty.
            if (bytes == null) {
				try {
					bytes = await _imageAsyncTaskQueue.Enqueue(() => {
						return App.CrossStorage.LocalMachine.DownloadUrl(
							$"{Api.ServerAddress}/file/{id}");
					});
				} catch {
					bytes = Images.MissingImage.Bytes;
				} 
            }

			await ApplyBytesToImage(image, bytes);
		}

        _ = Task.Run(LocalOrRemote);
        return image;
  }

	public static UniqueImage FromBytes(string uniqueId, byte[] bytes) {
		UniqueImage image = new UniqueImage { 
			UniqueId = uniqueId,
		};

		_ = Task.Run(async () => {
			await ApplyBytesToImage(image, bytes);
		});

		return image;
	}
}
