// Stand-in for Maui.PDFView (Vitvov.Maui.PDFView): a view holding the file path of the PDF it shows, an HTTP source that downloads to a cache file, the builder hook.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace Maui.PDFView
{
	/// <summary>
	/// Draws nothing here; the real control renders the PDF at Uri.
	/// </summary>
	public class PdfView : View
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfView));

		/// <summary>Path of the local PDF file shown.</summary>
		public string Uri
		{
			get => (string)GetValue(UriProperty);
			set => SetValue(UriProperty, value);
		}
	}

	public static class AppBuilderExtensions
	{
		/// <summary>Nothing to register: the stand-in PdfView needs no handler.</summary>
		public static MauiAppBuilder UseMauiPdfView(this MauiAppBuilder builder) => builder;
	}
}

namespace Maui.PDFView.DataSources
{
	public class HttpPdfSource
	{
		static readonly HttpClient _http = new HttpClient();
		readonly string _url;

		public HttpPdfSource(string url)
		{
			_url = url;
		}

		/// <summary>Downloads the PDF into a new file in FileSystem.CacheDirectory and returns its path.</summary>
		public async Task<string> GetFilePathAsync()
		{
			var bytes = await _http.GetByteArrayAsync(_url);
			var path = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid()}.pdf");
			await File.WriteAllBytesAsync(path, bytes);
			return path;
		}
	}
}
