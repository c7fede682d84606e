/*
 * Loads a remote PDF and shows it in a PdfView with a Close bar beneath it. Callers set RemoteURL
 * and then call Show. Show resolves the URL to a local file path through HttpPdfSource and gives
 * that path to the view. If that fails, the error is logged and shown, and the modal closes itself
 * as cancelled.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using LansaVo.Forms;
using Maui.PDFView;
using Maui.PDFView.DataSources;

namespace LansaVo.Modals
{
    public class PdfViewerModal : ModalForm<ModalFormResult>, Interfaces.IStyleable
    {
        public string RemoteURL;
        PdfView _pdfView;

        public PdfViewerModal()
        {
            // form layout
            Title = "";

            _pdfView = new PdfView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var actionBar = new Components.HorizontalTwoLabelActionBar()
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
            };

            actionBar.UpdateLabels("Close", "");

            ActionBar = actionBar;

            var content = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = {
                            _pdfView,
                        ActionBar,
                        }
            };

            // content
            Content = content;

            // styles
            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        void HandleActionBarLeftTapped(object sender, EventArgs e)
        {
            Done(new ModalFormResult()
            {
                IsCancelled = true,
            });
        }

        public void RefreshStyles(Styles.Theme theme)
        {
            this.BackgroundColor = theme.BackgroundColor;
        }

        public override async Task Show()
        {
            var pdfSource = new HttpPdfSource(RemoteURL);
            try
            {
                // The view receives the path returned by GetFilePathAsync, not RemoteURL itself,
                // so nothing displays until the awaited call returns.
                _pdfView.Uri = await pdfSource.GetFilePathAsync();
            }
            catch(Exception e)
            {
                Utils.Log(e.Message);
                await App.DisplayAlert("Error", e.Message, "OK");
                // Closing goes through the same handler as the Close button, so the caller gets an
                // ordinary cancelled result rather than an exception.
                HandleActionBarLeftTapped(this, EventArgs.Empty);
            }
        }
    }
}
