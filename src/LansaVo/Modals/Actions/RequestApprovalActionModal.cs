/*
 * Collects internal notes and photos before an approval request. Each photo is saved to storage
 * under a random GUID name and shown in the image list. Continue writes the notes into the given
 * QualityOrderApproval and returns it with the saved file names. Cancel deletes the saved files
 * and returns a cancelled result, and tapping a photo offers to delete it.
 */
namespace LansaVo.Modals.Actions;

using LansaVo.Components;
using LansaVo.Forms;
using LansaVo.Interfaces;
using LansaVo.Datatier.Maindefs;
using EZPhotos;
using _Maui2 = Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using _Maui = Microsoft.Maui.Controls;


// This modal is used to begin a new ApprovalAction to the order
public class RequestApprovalActionModalResult : ModalFormResult
{
    /// <summary>
    /// Left null in a cancelled result, which sets only IsCancelled.
    /// </summary>
    public QualityOrderApproval QualityOrderApproval;
    public List<string> FileNamesToUpload;
}

public class RequestApprovalActionModal : ModalForm<RequestApprovalActionModalResult>, IStyleable
{
    /// <summary>
    /// Storage names of photos saved during this modal, in capture order. Continue returns this
    /// same list instance.
    /// </summary>
    public List<string> FileNamesToUpload = [];

    QualityOrderApproval _qualityOrderApproval;

    public AutoHeightEditor _notesAutoHeightEditor;
    public ImageList _imageList;

    public RequestApprovalActionModal(QualityOrderApproval qualityOrderApproval, string friendlyKindName, string infoMessage)
    {
        Title = $"Add notes and photos for {friendlyKindName} Approval";
        _qualityOrderApproval = qualityOrderApproval;
        // The action bar sits after the expanding scroll view, so it stays at the bottom while the
        // notes and photos scroll.
        ActionBar = new HorizontalTwoLabelActionBar
        {
            VerticalOptions = LayoutOptions.End,
            LeftTapped = HandleActionBarLeftTapped,
            RightTapped = HandleActionBarRightTapped
        };
        (ActionBar as HorizontalTwoLabelActionBar).UpdateLabels(left: "Cancel", right: "Continue");

        _notesAutoHeightEditor = new AutoHeightEditor();
        _imageList = new ImageList { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
        _imageList.TakePhoto += HandleImageListTakePhoto;

        Content = new StackLayout
        {
            Spacing = 0f,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 10,
                        Margin = 10,
                        Children =
                        {
                            new BoxedLabel
                            {
                                Label =
                                {
                                    Text = infoMessage,
                                    FontAttributes = _Maui.FontAttributes.Bold,
                                    FontSize = _Maui.Device.GetNamedSize(_Maui.NamedSize.Medium, typeof(Label))
                                }
                            },
                            new BoxedLabel
                            {
                                Label =
                                {
                                    Text = "Internal Notes",
                                    FontSize = _Maui.Device.GetNamedSize(_Maui.NamedSize.Medium, typeof(Label))
                                }
                            },
                            _notesAutoHeightEditor,
                            new BoxedLabel
                            {
                                Label =
                                {
                                    Text = "Photos",
                                    FontSize = _Maui.Device.GetNamedSize(_Maui.NamedSize.Medium, typeof(Label))
                                }
                            },
                            _imageList
                        }
                    }
                },
                ActionBar
            }
        };

        Styles.RegisterStylable(this);
        // Applies the current theme right away, after registering for later theme changes.
        Styles.RefreshStyles(this);
    }

    async void HandleActionBarLeftTapped(object sender, EventArgs e)
    {
        // Asks only when photos were saved. With 0 photos it cancels at once. With 2 photos it
        // asks "discard 2 changes?", and answering NO returns, keeping the modal open. With 1
        // photo the text reads "change".
        var fileNamesToUploadCount = FileNamesToUpload.Count;
        var alertMessage = $"Are you sure you'd like to discard {fileNamesToUploadCount} change{(fileNamesToUploadCount == 1 ? "" : "s")}?";
        var confirmDiscard = fileNamesToUploadCount > 0;
        if (confirmDiscard)
            confirmDiscard = !await App.DisplayAlert("Confirm Cancel", alertMessage, "YES", "NO");
        if (confirmDiscard)
            return;

        App.LoadingOverlay.Show("Cleaning up", null);
        // Cleanup any images the order they would be orphaned. Unlikely edge case that results in some wasted disk space at most
        foreach (var fileName in FileNamesToUpload)
        {
            await App.CrossStorage.DeleteFile(fileName);
        }
        App.LoadingOverlay.Hide();

        Done(new RequestApprovalActionModalResult()
        {
            IsCancelled = true,
        });
    }

    async void HandleActionBarRightTapped(object sender, EventArgs e)
    {
        // Writes the notes straight into the object the caller passed in, not into a copy.
        _qualityOrderApproval.message = _notesAutoHeightEditor.Text;
        Done(new RequestApprovalActionModalResult()
        {
            IsCancelled = false,
            QualityOrderApproval = _qualityOrderApproval,
            FileNamesToUpload = FileNamesToUpload
        });
    }

    async void HandleImageListTakePhoto(object sender, EventArgs eventArgs)
    {
        App.LoadingOverlay.Show("One moment...", null);
        var photo = await App.GetService<IImageService>().CapturePhotoAsync(null);
        // A null capture leaves no file saved and nothing added to the list.
        if (photo == null)
        {
            App.LoadingOverlay.Hide();
            await App.DisplayAlert("Failed To Take Photo", "Failed to resize photo.", "OK");
            return;
        }

        using var stream = await photo.OpenReadAsync();
        // Reads the whole photo into a buffer sized by stream.Length. ReadExactly throws if the
        // stream ends early.
        var data = new byte[stream.Length];
        stream.ReadExactly(data, 0, data.Length);
        // The GUID string serves as both the storage file name and the list entry, so a later
        // delete can remove both by the same id.
        var fileName = Guid.NewGuid().ToString();
        await App.CrossStorage.SaveFile(fileName, data);

        FileNamesToUpload.Add(fileName);

        var image = UniqueImage.FromBytes(fileName, data);
        // The tap handler captures this photo's name and view, so each thumbnail deletes only
        // itself.
        image
            .GestureRecognizers
            .OnTap(() => HandleImageListImageTapped(fileName, image));
        _imageList.Images.Add(image);

        var osName = DeviceInfo.Current.Platform.ToString();
        App.LogFirebaseEvent("addPhoto", new Dictionary<string, object> { { "osName", osName } });

        App.LoadingOverlay.Hide();
    }

    async void HandleImageListImageTapped(string id, UniqueImage image)
    {
        var confirm = await App.DisplayAlert("Confirm Deletion", "Are you sure you'd like to delete this photo?", "YES", "NO");
        // Declining leaves the view, the name list and the stored file unchanged.
        if (!confirm)
            return;

        _imageList.Images.Remove(image);
        FileNamesToUpload.Remove(id);
        await App.CrossStorage.DeleteFile(id);
    }

    /// <summary>
    /// Only the background follows the theme here.
    /// </summary>
    public void RefreshStyles(Styles.Theme theme)
    {
        BackgroundColor = theme.BackgroundColor;
    }
}
