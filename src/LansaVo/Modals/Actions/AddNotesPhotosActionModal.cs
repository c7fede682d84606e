/*
 * Two modal forms let the user edit notes before an action, and the first also edits a set of
 * photos. Callers fill the public fields and call Show, which snapshots them as the originals and
 * builds the editor and image list. Newly taken photos are saved to CrossStorage under GUID names
 * and added to FileNamesToUpload. Server photos the user removes go into PhotoFileIDsToRemove. On
 * Cancel the current state is compared with the snapshots to count changes and delete new files;
 * on Continue, originally pending files the user removed are deleted and the edited lists are
 * returned through Done.
 */
using EZPhotos;
using LansaVo.Components;
using LansaVo.Forms;
using LansaVo.Interfaces;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace LansaVo.Modals.Actions;

public class AddNotesPhotosActionModal : ModalForm<AddNotesPhotosActionModalResult>, IStyleable
{
    /// <summary>
    /// Set by the caller before Show and changed in place as the user works. FileNamesToUpload
    /// holds local CrossStorage names of photos not yet uploaded; PhotoFileIDsToRemove holds server
    /// photo IDs marked for deletion.
    /// </summary>
    public string? Notes;
    public List<string> FileNamesToUpload;
    public List<string> PhotoFileIDsToRemove;

    /// <summary>
    /// Server photo IDs to show as existing images. IDs already in PhotoFileIDsToRemove are skipped
    /// when the list is built.
    /// </summary>
    public List<string> PhotoFileIDs;
    
    /// <summary>
    /// Copies taken in Show, so Show must run before either action bar handler. The list copies are
    /// made with ToList, so later edits to the live lists do not change them.
    /// </summary>
    public string? _originalNotes;
    public List<string> _originalFileNamesToUpload;
    public List<string> _originalPhotoFileIDsToRemove;
    
    public AutoHeightEditor _notesAutoHeightEditor;
    public ImageList _imageList;

    public AddNotesPhotosActionModal()
    {
        Title = "Add note and photos";
        
        ActionBar = new HorizontalTwoLabelActionBar
        {
            VerticalOptions = LayoutOptions.End,
            LeftTapped = HandleActionBarLeftTapped,
            RightTapped = HandleActionBarRightTapped
        };
        ((HorizontalTwoLabelActionBar)ActionBar).UpdateLabels("Cancel", "Continue");
        
        _notesAutoHeightEditor = new AutoHeightEditor();
        _imageList = new ImageList()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start
        };
        // Fires when the list's take-photo control is used, and leads into the capture, save and
        // display path below.
        _imageList.TakePhoto += HandleImageListTakePhoto;
        
        Content = new StackLayout
        {
            Spacing = 0,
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
                                    Text = "Notes"
                                }
                            },
                            _notesAutoHeightEditor,
                            new BoxedLabel
                            {
                                Label =
                                {
                                    Text = "Photos"
                                }
                            },
                            _imageList
                        }
                    }
                },
                ActionBar
            }
        };

        // Registers the form for theme changes and applies the current theme straight away through
        // RefreshStyles.
        Styles.RegisterStylable(this);
        Styles.RefreshStyles(this);
    }

    /// <summary>
    /// Counts changes, asks for confirmation only if there are any, then deletes the photos taken
    /// in this session before closing as cancelled.
    /// </summary>
    private async void HandleActionBarLeftTapped(object? sender, EventArgs e)
    {
        var changeCount = 0;
        var fileNamesToRemove = new List<string>();

        // The notes count as at most one change, whatever was edited.
        changeCount += _notesAutoHeightEditor.Text != _originalNotes ? 1 : 0;

        // Names present now but not in the snapshot were taken in this session. They are collected
        // for deletion, because cancelling must not leave their files in storage.
        foreach (var item in FileNamesToUpload)
        {
            if (!_originalFileNamesToUpload.Contains(item))
            {
                fileNamesToRemove.Add(item);
                changeCount++;
            }
        }
        
        // Originally pending photos the user removed count as changes but are not deleted. Their
        // files were kept at tap time so that cancelling leaves the caller's pending photos
        // intact. For example, two new photos plus one removed original pending photo gives 3, or
        // 4 if the notes also changed.
        foreach (var item in _originalFileNamesToUpload)
        {
            if (!FileNamesToUpload.Contains(item))
                changeCount++;
        }

        // Only server photos newly marked in this session are counted; marks that existed at Show
        // are not.
        foreach (var item in PhotoFileIDsToRemove)
        {
            if (!_originalPhotoFileIDsToRemove.Contains(item))
                changeCount++;
        }

        var message = $"Are you sure you'd like to discard {changeCount} change{(changeCount == 1 ? "" : "s")}?";

        // With zero changes the form closes without asking.
        if (changeCount > 0)
        {
            // use native APIs to confirm user wants to close modal form
            var answer = await App.DisplayAlert("Confirm Cancel", message, "YES", "NO");
            if (!answer) return;
        }
        
        // remove any newly taken photos from the session
        App.LoadingOverlay.Show("Cleaning up");

        // Deletes are awaited one at a time while the overlay is shown. If one throws, the overlay
        // stays up and Done is not reached.
        foreach (var fileName in fileNamesToRemove)
        {
            await App.CrossStorage.DeleteFile(fileName);
        }
        
        App.LoadingOverlay.Hide();
        
        Done(new AddNotesPhotosActionModalResult { IsCancelled = true });
    }
    
    /// <summary>
    /// Accepts the edits. Originally pending photos that the user removed are deleted only now,
    /// because their deletion was deferred at tap time.
    /// </summary>
    private async void HandleActionBarRightTapped(object? sender, EventArgs e)
    {
        var fileNamesToRemove = new List<string>();

        foreach (var item in _originalFileNamesToUpload)
        {
            if (!FileNamesToUpload.Contains(item))
                fileNamesToRemove.Add(item);
        }
        
        // remove any photos that were removed from the session
        App.LoadingOverlay.Show("Cleaning up");

        foreach (var fileName in fileNamesToRemove)
        {
            await App.CrossStorage.DeleteFile(fileName);
        }
        
        App.LoadingOverlay.Hide();
        
        Done(new AddNotesPhotosActionModalResult
        {
            IsCancelled = false,
            Notes = _notesAutoHeightEditor.Text,
            FileNamesToUpload = FileNamesToUpload,
            PhotoFileIDsToRemove = PhotoFileIDsToRemove
        });
    }

    /// <summary>
    /// Captures one photo and stores its bytes under a new GUID name. It then adds the photo to the
    /// pending list and the image list with a tap-to-delete handler.
    /// </summary>
    private async void HandleImageListTakePhoto(object? sender, EventArgs eventArgs)
    {
        App.LoadingOverlay.Show("One moment...");
        
        var result = await App.GetService<EZPhotos.IImageService>().CapturePhotoAsync(null);

        // A null result is treated as a cancelled capture: the overlay is hidden and nothing is
        // stored.
        if (result == null)
        {
            App.LoadingOverlay.Hide();
            
            return;
        }
            
        using var stream = await result.OpenReadAsync();
            
        // The buffer is sized from the stream length. ReadExactly throws if fewer bytes arrive
        // than that length.
        var data = new byte[stream.Length];
            
        stream.ReadExactly(data, 0, data.Length);

        // save photo to cross-platform storage engine and add to FileNamesToUpload
        var fileName = Guid.NewGuid().ToString();
            
        // The file is saved before its name is added to FileNamesToUpload, so the list names only
        // files that were written.
        await App.CrossStorage.SaveFile(fileName, data);

        FileNamesToUpload.Add(fileName);

        var image = UniqueImage.FromBytes(fileName, data);
        
        // The closure captures this photo's name and image, and passes isPending true so a later
        // tap treats it as a local file.
        image.GestureRecognizers.OnTap(() =>
        {
            HandleImageListImageTapped(fileName, true, false, image);
        });

        _imageList.Images.Add(image);

        // record analytics event
        var platform = DeviceInfo.Current.Platform.ToString();
                
        App.LogFirebaseEvent("addPhoto", new Dictionary<string, object>
        {
            { "osName", platform }
        });

        App.LoadingOverlay.Hide();
    }

    /// <summary>
    /// Confirms, then removes the image from view. Local pending files leave FileNamesToUpload.
    /// Server IDs are added to PhotoFileIDsToRemove and logged, but not deleted here.
    /// </summary>
    private async void HandleImageListImageTapped(string? id, bool isPending, bool isQueued, UniqueImage image)
    {
        // prompt user to see if they want to remove photo
        var message = "Are you sure you'd like to delete this photo?";
            
        if (!await App.DisplayAlert("Confirm Deletion", message, "YES", "NO"))
            return;

        _imageList.Images.Remove(image);
            
        // A pending file is deleted from storage at once only if it was taken in this session.
        // Files pending when the form opened are kept until Continue, so that Cancel can leave
        // them in place.
        if (isPending)
            FileNamesToUpload.Remove(id!);

        // if it's pending, immediately remove it from storage - unless it was pending when the view was opened
        if (isPending && !_originalFileNamesToUpload.Contains(id))
            await App.CrossStorage.DeleteFile(id);
            
        // Only server photos go on to be marked and logged below.
        if (isPending)
            return;

        // mark for deletion
        PhotoFileIDsToRemove.Add(id!);
            
        var platform = DeviceInfo.Current.Platform.ToString();
                
        App.LogFirebaseEvent("removePhoto", new Dictionary<string, object>
        {
            { "osName", platform }
        });
    }

    /// <summary>
    /// Called by Styles when the theme is applied; only the background colour follows the theme.
    /// </summary>
    public void RefreshStyles(Styles.Theme theme)
    {
        BackgroundColor = theme.BackgroundColor;
    }

    /// <summary>
    /// Snapshots the inputs, then fills the editor and the image list, with server photos first and
    /// pending local photos after them.
    /// </summary>
    public override async Task Show()
    {
        _originalNotes = Notes;
        _originalFileNamesToUpload = FileNamesToUpload.ToList();
        _originalPhotoFileIDsToRemove = PhotoFileIDsToRemove.ToList();
        
        _notesAutoHeightEditor.Text = Notes;

        // Each server image gets a tap handler with isPending false, so removing it marks its ID
        // instead of deleting a file.
        foreach (var photoFileId in PhotoFileIDs)
        {
            if (PhotoFileIDsToRemove.Contains(photoFileId)) continue;
            
            var image = UniqueImage.FromLocalOrRemote(photoFileId);
            
            image.GestureRecognizers.OnTap(() =>
            {
                HandleImageListImageTapped(photoFileId, false, false, image);
            });
            
            _imageList.Images.Add(image);
        }

        // Pending files are loaded only from local storage, and a tap on one takes the
        // pending-file path.
        foreach (var fileName in FileNamesToUpload)
        {
            var image = UniqueImage.FromLocal(fileName);
            
            image.GestureRecognizers.OnTap(() =>
            {
                HandleImageListImageTapped(fileName, true, false, image);
            });

            _imageList.Images.Add(image);
        }
    }
}

/// <summary>
/// Carries the notes result of NotifySalesActionModal. Only Notes is set by that form; the two list
/// fields are left unset.
/// </summary>
public class NotifySalesActionModalResult : ModalFormResult
{
    public string? Notes;
    public List<string> FileNamesToUpload;
    public List<string> PhotoFileIDsToRemove;
}

/// <summary>
/// A notes-only form with the same layout and action bar as the photo form, and without any photo
/// state.
/// </summary>
public class NotifySalesActionModal : ModalForm<NotifySalesActionModalResult>, IStyleable
{
    public string? Notes;
    public string? _originalNotes;
    
    public AutoHeightEditor _notesAutoHeightEditor;

    public NotifySalesActionModal()
    {
        Title = "Notify Salesperson";
        
        ActionBar = new HorizontalTwoLabelActionBar
        {
            VerticalOptions = LayoutOptions.End,
            LeftTapped = HandleActionBarLeftTapped,
            RightTapped = HandleActionBarRightTapped
        };
        ((HorizontalTwoLabelActionBar)ActionBar).UpdateLabels("Cancel", "Continue");

        _notesAutoHeightEditor = new AutoHeightEditor();
        
        Content = new StackLayout
        {
            Spacing = 0,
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
                                    Text = "Notes"
                                }
                            },
                            _notesAutoHeightEditor
                        }
                    }
                },
                ActionBar
            }
        };

        Styles.RegisterStylable(this);
        Styles.RefreshStyles(this);
    }

    /// <summary>
    /// With no files to track, the only possible change is the notes. The confirmation therefore
    /// reports at most 1 change.
    /// </summary>
    private async void HandleActionBarLeftTapped(object? sender, EventArgs e)
    {
        var changeCount = 0;

        changeCount += _notesAutoHeightEditor.Text != _originalNotes ? 1 : 0;

        var message = $"Are you sure you'd like to discard {changeCount} change{(changeCount == 1 ? "" : "s")}?";

        if (changeCount > 0)
        {
            // use native APIs to confirm user wants to close modal form
            var answer = await App.DisplayAlert("Confirm Cancel", message, "YES", "NO");
            if (!answer) return;
        }
        
        App.LoadingOverlay.Show("Cleaning up");

        App.LoadingOverlay.Hide();
        
        Done(new NotifySalesActionModalResult { IsCancelled = true });
    }
    
    /// <summary>
    /// Returns the editor text as the notes without comparing it to the original.
    /// </summary>
    private async void HandleActionBarRightTapped(object? sender, EventArgs e)
    {
        App.LoadingOverlay.Show("Cleaning up");

        App.LoadingOverlay.Hide();
        
        Done(new NotifySalesActionModalResult
        {
            IsCancelled = false,
            Notes = _notesAutoHeightEditor.Text
        });
    }

    public void RefreshStyles(Styles.Theme theme)
    {
        BackgroundColor = theme.BackgroundColor;
    }

    /// <summary>
    /// Records the starting notes so Cancel can tell whether they changed, then shows them in the
    /// editor.
    /// </summary>
    public override async Task Show()
    {
        _originalNotes = Notes;
        
        _notesAutoHeightEditor.Text = Notes;
    }
}
