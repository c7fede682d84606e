/*
 * Carries a notes-and-photos modal's result: notes, files to upload, and photo IDs to remove.
 */
using LansaVo.Forms;

namespace LansaVo.Modals.Actions;

public class AddNotesPhotosActionModalResult : ModalFormResult
{
    public string? Notes;
    public List<string> FileNamesToUpload;
    public List<string> PhotoFileIDsToRemove;
}
