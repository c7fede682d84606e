/*
 * Shows a single remote image with a Close bar beneath it. Callers set RemoteURL and then call
 * Show, which logs the URL and loads the image through Utils.ImageSourceFromUrl. Closing reports
 * the form as cancelled.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using LansaVo.Forms;

namespace LansaVo.Modals
{
    public class ImageViewerModal : ModalForm<ModalFormResult>, Interfaces.IStyleable
    {
        public string RemoteURL;
        Image _imageViewer;

        public ImageViewerModal()
        {
            // form layout
            Title = "";

            _imageViewer = new Microsoft.Maui.Controls.Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Only the left handler is wired and the right label is blank, so Close is the only
            // action.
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
                            _imageViewer,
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
            // RemoteURL must be set before Show. The image stays empty until the awaited load
            // completes.
            Console.WriteLine("Uri = " + RemoteURL);
            _imageViewer.Source = await Utils.ImageSourceFromUrl(RemoteURL);
        }
    }
}
