/*
 * Renders one quality workflow job as a card. The card has a header with the job name and last
 * update, the job's approvals, its notes and photos, one component per question, an optional
 * penalty component for a non-current job, and Cancel and Pause/Complete buttons when the job is
 * current. Child question components call back into this component, which recomputes completion
 * and the button label before forwarding persistence to the host through the Persist delegate.
 * Submitting runs a fixed chain: commission check, paid-performance prompt, approval gathering,
 * then the Submit event. Unsaved edits live on the job object itself and are counted against
 * job.Original to decide whether Cancel must confirm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using LansaVo.Modals;
using LansaVo.Modals.Actions;

namespace LansaVo.Forms {

public class QualityOrderWorkflowJobComponent : LansaVo.Components.ExtendedFrame, Interfaces.IStyleable {

    /// <summary>
    /// The same list instance is handed to every question component, so an approval added in
    /// ShowApprovalModalIfNeeded is visible to them and to GetHighestPriorityApprovalKind.
    /// </summary>
    private List<QualityOrderApproval> _qualityOrderApprovals;
    private QualityOrderWorkflowJob _qualityOrderWorkflowJob;
    /// <summary>
    /// Read during construction to decide which tap handlers and buttons exist; changing it later
    /// does not rewire the card.
    /// </summary>
    public bool IsCurrent;

    public EventHandler SelectAlternatePart;
    public EventHandler<QualityOrderWorkflowForm.CommonEventArgs> Cancel;
    public EventHandler<QualityOrderWorkflowForm.CommonEventArgs> Submit;
    /// <summary>
    /// Awaited without a null check as the first step of DoSubmit; a false result stops the submit.
    /// </summary>
    public Func<Task<bool>> EnsureCommissionsUpdated;
    public Action<Microsoft.Maui.Controls.Element> ScrollToNotes;
    /// <summary>
    /// Invoked without a null check from HandlePersist, ShowApprovalModalIfNeeded and
    /// UpdateNotesAndPhotos, so the host must set it before any edit.
    /// </summary>
    public Func<Task> Persist;

    private string _qualityOrderID;
    private readonly LansaVo.Components.BoxedLabel _cancelBoxedLabel;
    private readonly LansaVo.Components.BoxedLabel _jobNameBoxedLabel;
    private readonly LansaVo.Components.BoxedLabel _lastUpdatedBoxedLabel;
    private readonly LansaVo.Components.BoxedLabel _notesBoxedLabel;
    private readonly LansaVo.Components.BoxedLabel _submitBoxedLabel;
    private readonly Microsoft.Maui.Controls.Grid _buttonGrid;
    private readonly Microsoft.Maui.Controls.Grid _headerGrid;
    private readonly LansaVo.Components.IconButton _addNotesAndImagesIconButton;
    private readonly LansaVo.Components.ImageList _imageList;
    private readonly Microsoft.Maui.Controls.StackLayout _approvalsStackLayout;
    private readonly Microsoft.Maui.Controls.StackLayout _notesAndPhotosStackLayout;
    private readonly Microsoft.Maui.Controls.StackLayout _stackLayout;

    private QualityOrderWorkflowJobPenaltyComponent _qualityOrderWorkflowJobPenaltyComponent;

    /// <summary>
    /// Adds one for changed job notes, one per question whose selected answer or notes differ from
    /// Original, and one per pending upload or removal. Example: edited notes, 2 new photos and one
    /// changed answer give 1 + 2 + 1 = 4. It expects every current question to have a match by _id
    /// in Original.
    /// </summary>
    public int ChangeCount {
        get {
            var count = 0;
            count += _qualityOrderWorkflowJob.notes != _qualityOrderWorkflowJob.Original.notes ? 1 : 0;
            count += _qualityOrderWorkflowJob.FileNamesToUpload.Count;
            count += _qualityOrderWorkflowJob.PhotoFileIDsToRemove.Count;
            var originals = _qualityOrderWorkflowJob.Original.qualityOrderWorkflowJobQuestions;
            foreach (var question in _qualityOrderWorkflowJob.qualityOrderWorkflowJobQuestions) {
                var original = originals.Find(i => i._id == question._id);
                // Both sides use ?., so two unselected answers compare equal and count nothing,
                // while selecting an answer where none was selected counts one.
                count += question.SelectedAnswer?._id != original.SelectedAnswer?._id ? 1 : 0;
                count += question.notes != original.notes ? 1 : 0;
                count += question.FileNamesToUpload.Count;
                count += question.PhotoFileIDsToRemove.Count;
            }
            return count;
        }
    }

    /// <summary>
    /// Children are added to _stackLayout in display order: header, approvals, notes and photos,
    /// questions, penalty, then buttons.
    /// </summary>
    public QualityOrderWorkflowJobComponent(string qualityOrderID, QualityOrderWorkflowJob qualityOrderWorkflowJob, List<QualityOrderApproval> qualityOrderApprovals, bool isCurrent, bool showPenaltySection) {
        this._qualityOrderID = qualityOrderID;
        this._qualityOrderApprovals = qualityOrderApprovals;
        this._qualityOrderWorkflowJob = qualityOrderWorkflowJob;
        this.IsCurrent = isCurrent;

        this.HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand;
        this.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Start;

        this._stackLayout = new Microsoft.Maui.Controls.StackLayout {
            Spacing = 1, Padding = 0, BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent
        };
        this.Content = _stackLayout.FillAndExpand();

        // The header is dimmed to 0.4 opacity unless the job is current or the penalty section is
        // shown.
        _stackLayout.Children.Add(_headerGrid = new Microsoft.Maui.Controls.Grid {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            Opacity         = isCurrent || showPenaltySection ? 1.0f : 0.4f,
            Padding         = 6,
            ColumnDefinitions = new Microsoft.Maui.Controls.ColumnDefinitionCollection {
                new Microsoft.Maui.Controls.ColumnDefinition { Width = Microsoft.Maui.GridLength.Star },
                new Microsoft.Maui.Controls.ColumnDefinition { Width = Microsoft.Maui.GridLength.Auto }
            },
            RowDefinitions = new Microsoft.Maui.Controls.RowDefinitionCollection {
                new Microsoft.Maui.Controls.RowDefinition { Height = Microsoft.Maui.GridLength.Auto },
                new Microsoft.Maui.Controls.RowDefinition { Height = Microsoft.Maui.GridLength.Auto }
            }
        });

        _headerGrid.Add(_jobNameBoxedLabel = new LansaVo.Components.BoxedLabel {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            Label = { FontAttributes=Microsoft.Maui.Controls.FontAttributes.Bold, Text = qualityOrderWorkflowJob.qualityJobName, Margin = 0 }
        }, 0, 0);
        _headerGrid.Add(_lastUpdatedBoxedLabel = new LansaVo.Components.BoxedLabel {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            Label = { FontAttributes=Microsoft.Maui.Controls.FontAttributes.Italic, LineBreakMode=Microsoft.Maui.LineBreakMode.WordWrap, Margin = 0 }
        }, 0, 1);
        _headerGrid.Add(_addNotesAndImagesIconButton = new LansaVo.Components.IconButton {
            Label = { Text="\uF030", FontSize=25, HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.End, HorizontalTextAlignment=Microsoft.Maui.TextAlignment.End },
            IsVisible = IsCurrent,
            Padding = 5,
            WidthRequest = 50
        }, 1, 0);
        // Spanning both rows keeps the button beside both the job name and the last-updated line.
        Microsoft.Maui.Controls.Grid.SetRowSpan(_addNotesAndImagesIconButton, 2);
        // Taps are wired only for the current job, so other cards stay read-only.
        if (IsCurrent) _addNotesAndImagesIconButton.GestureRecognizers.OnTap(async () => { await UpdateNotesAndPhotos(); });

        var lastUpdated = "";
        // Text is built only when a timestamp is set, e.g. "Completed by <user> <formatted time>";
        // Trim strips the trailing space if the formatter returns nothing.
        if (qualityOrderWorkflowJob.lastUpdatedTimestamp != Maindefs.NullTimestamp) {
            lastUpdated += qualityOrderWorkflowJob.isComplete ? "Completed by " : "Updated by ";
            lastUpdated += $"{qualityOrderWorkflowJob.lastUpdatedSiteUserName} ";
            lastUpdated += Formatters.FormatTimestamp(Locales.GetCurrentLocaleCode(), qualityOrderWorkflowJob.lastUpdatedTimestamp, true);
            lastUpdated  = lastUpdated.Trim();
        }
        _lastUpdatedBoxedLabel.Label.Text = lastUpdated;
        _lastUpdatedBoxedLabel.IsVisible = !string.IsNullOrWhiteSpace(lastUpdated);
        // When the last-updated line is hidden, the job name gets a margin of 5 to fill the
        // header.
        _jobNameBoxedLabel.Label.Margin = _lastUpdatedBoxedLabel.IsVisible ? 0 : 5;

        _stackLayout.Children.Add(_approvalsStackLayout = new Microsoft.Maui.Controls.StackLayout {
            Spacing = 10,
            Padding = 10,
            IsVisible = false
        });
        // Must run after _approvalsStackLayout is assigned, because it fills and toggles that
        // layout.
        DrawApprovalsArea();

        _stackLayout.Children.Add(_notesAndPhotosStackLayout = new Microsoft.Maui.Controls.StackLayout {
            BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent,
            Opacity = IsCurrent ? 1.0f : 0.4f,
            Spacing = 10, Padding = 10,
            IsVisible = false
        });

        _notesAndPhotosStackLayout.Children.Add(_notesBoxedLabel = new LansaVo.Components.BoxedLabel {
            IsVisible = false,
            Label = { FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)) }
        });
        if (IsCurrent) _notesBoxedLabel.GestureRecognizers.OnTap(async () => { await UpdateNotesAndPhotos(); });

        _notesAndPhotosStackLayout.Children.Add(_imageList = new LansaVo.Components.ImageList {
            IsVisible = false,
            BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent,
            TopStackLayout = { Spacing = 10, HeightRequest = 100, Margin = 0 },
            TakePhotoButton = { IsVisible = false },
            ImageCountLabel = { Margin = new Microsoft.Maui.Thickness(0, 10, 0, 0) },
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand
        });
        if (IsCurrent) _imageList.BottomStackLayout.GestureRecognizers.OnTap(async () => { await UpdateNotesAndPhotos(); });

        // Runs only after both _notesBoxedLabel and _imageList exist, since it sets both.
        DrawNotesAndPhotosArea();

        // Questions are shown only when the user's job kinds include this job's kind or the
        // penalty section is requested.
        if (App.CurrentSiteUser.qualityJobKindIDs.Contains(this._qualityOrderWorkflowJob.qualityJobKind_id) == true || showPenaltySection) {
            // Sorts the job's own list in place, which also fixes the order
            // GetHighestPriorityApprovalKind walks and so which action wins a tie.
            this._qualityOrderWorkflowJob.qualityOrderWorkflowJobQuestions.Sort((a,b) => a.sortOrder.CompareTo(b.sortOrder));
            foreach (var qualityOrderWorkflowJobQuestion in this._qualityOrderWorkflowJob.qualityOrderWorkflowJobQuestions) {
                _stackLayout.Children.Add(new QualityOrderWorkflowJobQuestionComponent(qualityOrderWorkflowJobQuestion, _qualityOrderApprovals, this.IsCurrent) {
                    GetImmediateApproval = HandleGetImmediateApproval,
                    NeededImmediateApproval = HandleNeededImmediateApproval,
                    Persist = HandlePersist,
                    SelectAlternatePart = HandleSelectAlternatePart
                });
            }
            // The penalty component exists only for a non-current job with the penalty section;
            // otherwise the field stays null, and only its Update callback reaches
            // HandleUpdateCommission.
            if (!isCurrent && showPenaltySection) {
                _stackLayout.Children.Add(_qualityOrderWorkflowJobPenaltyComponent = new QualityOrderWorkflowJobPenaltyComponent(_qualityOrderWorkflowJob) {
                    ScrollToNotes = HandleScrollToNotes,
                    Update = HandleUpdateCommission
                });
            }
        }

        _cancelBoxedLabel = new LansaVo.Components.BoxedLabel {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
            Label = { HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand, Text="Cancel", HorizontalTextAlignment=Microsoft.Maui.TextAlignment.Center, Margin = 14, FontAttributes=Microsoft.Maui.Controls.FontAttributes.Bold }
        };
        // Both buttons are always built, but the grid holding them is added only for the current
        // job.
        _cancelBoxedLabel.GestureRecognizers.OnTap(HandleCancelBoxedLabelClicked);

        _submitBoxedLabel = new LansaVo.Components.BoxedLabel {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.FillAndExpand,
            Label = { HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand, Text="Pause", HorizontalTextAlignment=Microsoft.Maui.TextAlignment.Center, Margin = 14, FontAttributes=Microsoft.Maui.Controls.FontAttributes.Bold }
        };
        _submitBoxedLabel.GestureRecognizers.OnTap(HandleSubmitBoxedLabelClicked);

        _buttonGrid = new Microsoft.Maui.Controls.Grid {
            RowSpacing = 0,
            ColumnSpacing = 1,
            Margin = 0,
            Padding = 0,
            ColumnDefinitions = ViewUtils.ColumnDefinitions(Microsoft.Maui.GridLength.Star, Microsoft.Maui.GridLength.Star),
            RowDefinitions = ViewUtils.RowDefinitions(Microsoft.Maui.GridLength.Auto),
        };
        _buttonGrid.Add(_cancelBoxedLabel, 0, 0);
        _buttonGrid.Add(_submitBoxedLabel, 1, 0);
        if (IsCurrent) _stackLayout.Children.Add(_buttonGrid);

        // Registers with the style registry, then applies the current theme at once.
        Styles.RegisterStylable(this);
        Styles.RefreshStyles(this);

        // Must precede UpdateSubmitBoxedLabel, which reads the isComplete value computed here.
        UpdateIsComplete();
        UpdateSubmitBoxedLabel();
    }

    /// <summary>
    /// Each awaited step can end the chain: a failed commission check, a cancelled commission
    /// modal, or a cancelled approval modal. When approvals are recorded, ShowApprovalModalIfNeeded
    /// persists them and returns false, so Submit still fires.
    /// </summary>
    private async void DoSubmit() {
        var success = await EnsureCommissionsUpdated();
        if (!success) return;
        if (await ShowPromptPaidPerformanceModal()) return;
        if (await ShowApprovalModalIfNeeded()) return;
        this.Submit?.Invoke(this, new QualityOrderWorkflowForm.CommonEventArgs {
            QualityOrderWorkflowJob = _qualityOrderWorkflowJob
        });
    }

    private void DrawApprovalsArea() {
        // Pending, Not Required and unknown statuses give empty text, so only finished approvals
        // show who completed them.
        string GetCompletionText(QualityOrderApproval approval) {
            var timestamp  = Formatters.FormatTimestamp(Locales.GetCurrentLocaleCode(), approval.completionTimestamp, true);
            var completion = approval.completionName;
            return approval.status switch {
                "Approved"             => $"Approved by {completion} {timestamp}",
                "Denied"               => $"Denied by {completion} {timestamp}",
                "Not Required"         => $"",
                "Overridden Approval"  => $"Approved (Overridden) by {completion} {timestamp}",
                "Overridden Denial"    => $"Denied (Overridden) by {completion} {timestamp}",
                "Pending"              => $"",
                _                      => "",
            };
        }

        // brokeredTo and partner both render as customer approval; the timestamp carries its own
        // leading space.
        string GetKindText(QualityOrderApproval approval, bool isPending) {
            var awaiting = isPending ? "Awaiting" : "Was awaiting";
            var timestamp = $" {Formatters.FormatTimestamp(Locales.GetCurrentLocaleCode(), approval.timestamp, true)}";
            return approval.kind switch {
                "brokeredTo"   => $"{awaiting} customer approval{timestamp}",
                "partner"      => $"{awaiting} customer approval{timestamp}",
                "salesperson"  => $"{awaiting} salesperson approval{timestamp}",
                "role"         => $"{awaiting} role approval{timestamp}",
                _              => "",
            };
        }

        // Rebuilds the list from scratch so a repeat call does not duplicate entries.
        _approvalsStackLayout.Children.Clear();

        // Matches on both the order ID and the job ID, because the shared list can hold approvals
        // for other jobs.
        var approvals = _qualityOrderApprovals.Where(i => i.qualityOrder_id == _qualityOrderID && i.qualityOrderWorkflowJob_id == _qualityOrderWorkflowJob._id).ToList();
        // The assignment sets visibility and the test exits early when this job has no approvals.
        if (!(_approvalsStackLayout.IsVisible = approvals.Count > 0)) return;
        // Oldest request first.
        approvals.Sort((a,b) => a.timestamp.CompareTo(b.timestamp));

        foreach (var approval in approvals) {
            // Not Required approvals are skipped entirely, leaving no row.
            if (approval.status == "Not Required") continue;
            var isPending = approval.status == "Pending";
            var kind = GetKindText(approval, isPending);
            var message = approval.message;
            var completion = isPending ? "" : GetCompletionText(approval);
            var notes = isPending ? "" : approval.completionNotes;
            _approvalsStackLayout.Add(new QualityOrderApprovalComponent(kind, message, completion, notes));
        }
    }
    /// <summary>
    /// Shows notes and photos, building the image list from kept remote photos followed by pending
    /// local uploads.
    /// </summary>
    private void DrawNotesAndPhotosArea() {
        var qualityOrderWorkflowJob = _qualityOrderWorkflowJob;
        var doNotesExist  = !string.IsNullOrWhiteSpace(qualityOrderWorkflowJob.notes);
        var doPhotosExist = qualityOrderWorkflowJob.HasPhotos;

        // Hides the whole area and stops when there are neither notes nor photos.
        if (!(_notesAndPhotosStackLayout.IsVisible = doNotesExist | doPhotosExist)) {
            return;
        }

        _notesBoxedLabel.IsVisible = doNotesExist;
        _notesBoxedLabel.Label.Text = qualityOrderWorkflowJob.notes;

        _imageList.IsVisible = doPhotosExist;
        if (!doPhotosExist) return;

        var images = new List<LansaVo.Components.UniqueImage>();
        // Remote IDs marked for removal are left out. Example: photos [a, b, c], removal [b] and
        // uploads [x] give images a, c, x. Views already in _imageList are reused by key so their
        // tap handlers and loaded images carry over.
        foreach (var s in qualityOrderWorkflowJob.photoFile_ids) {
            if (!qualityOrderWorkflowJob.PhotoFileIDsToRemove.Contains(s)) {
                var existing = _imageList.Find(s);
                if (existing != null) {
                    images.Add(existing);
                } else {
                    var uniqueImage = LansaVo.Components.UniqueImage.FromLocalOrRemote(s);
                    // Remote photos open the editor only on the current job.
                    if (IsCurrent) uniqueImage.GestureRecognizers.OnTap(async () => { await UpdateNotesAndPhotos(); });
                    images.Add(uniqueImage);
                }
            }
        }
        foreach (var s in qualityOrderWorkflowJob.FileNamesToUpload) {
            var existing = _imageList.Find(s);
            if (existing != null) {
                images.Add(existing);
            } else {
                var uniqueImage = LansaVo.Components.UniqueImage.FromLocal(s);
                // New local images get the editor tap without checking IsCurrent.
                uniqueImage.GestureRecognizers.OnTap(async () => { await UpdateNotesAndPhotos(); });
                images.Add(uniqueImage);
            }
        }

        // Patch touches the view, so it is sent to the main thread.
        Utils.RunOnMainThread(async () => {
            await _imageList.Patch(images);
        });
    }

    /// <summary>
    /// Returns the approval kind, role ID and question IDs for answers that still need approval, or
    /// three nulls. It walks every selected answer, plus the given answer ID even if not yet
    /// selected, in questions not tied to any approval. A lower index in the priority list wins,
    /// and ties keep the first action found. Example: Q1 has an action at index 2 and Q2 one at
    /// index 0, so the IDs are {Q1, Q2} and Q2's action decides the kind and role.
    /// </summary>
    private (string?,string?,List<string>?) GetHighestPriorityApprovalKind(string? forQualityOrderWorkflowJobQuestionAnswerID = null) {

        bool AlreadyTiedToApproval(QualityOrderWorkflowJobQuestion question) {
            // Checks the whole shared list, so a question covered by any existing approval,
            // whatever its status, is excluded.
            return _qualityOrderApprovals.Any(s => s.qualityOrderWorkflowJobQuestion_ids.Contains(question._id));
        }

        var highestIndex = Int32.MaxValue;
        var ids = new HashSet<string>();
        QualityOrderWorkflowJobQuestionAnswerAction? finalAction = null;
        foreach (var question in _qualityOrderWorkflowJob.qualityOrderWorkflowJobQuestions) {
            foreach (var answer in question.qualityOrderWorkflowJobQuestionAnswers) {
                if (AlreadyTiedToApproval(question)) continue;
                // The extra ID lets a question ask about an answer that is about to be selected.
                if (!answer.isSelected && answer._id != forQualityOrderWorkflowJobQuestionAnswerID) continue;
                foreach (var action in answer.QualityOrderWorkflowJobQuestionAnswerActions) {
                    if (Maindefs.isIDNull(action.qualityResponseActionKind_id)) continue;
                    var index = Constants.QualityResponseActionKindPriority.IndexOf(action.qualityResponseActionKind_id);
                    // Action kinds missing from the priority list add nothing, not even their
                    // question ID.
                    if (index == -1) continue;
                    // Added before the priority test, so a question with only lower-priority
                    // actions still joins the approval.
                    ids.Add(question._id);
                    if (index >= highestIndex) continue;
                    highestIndex = index;
                    finalAction = action;
                }
            }
        }
        if (finalAction == null) return (null,null,null);
        return (Constants.QualityResponseActionKindToQualityOrderApprovalKindMap[finalAction.qualityResponseActionKind_id], finalAction.role_id, ids.ToList());
    }

    /// <summary>
    /// Handed to question components; returns true when the user cancels the approval modal.
    /// </summary>
    private Task<bool> HandleGetImmediateApproval(string forQualityOrderWorkflowJobQuestionAnswerID) {
        return ShowApprovalModalIfNeeded(true, forQualityOrderWorkflowJobQuestionAnswerID);
    }

    /// <summary>
    /// A child reporting that immediate approval was needed triggers the full submit chain.
    /// </summary>
    private void HandleNeededImmediateApproval(object? sender, EventArgs e) {
        DoSubmit();
    }

    /// <summary>
    /// Completion and the label are recomputed before the host persists, so the saved isComplete
    /// reflects the latest answers.
    /// </summary>
    private async Task HandlePersist() {
        UpdateIsComplete();
        UpdateSubmitBoxedLabel();
        await Persist();
    }

    private void HandleScrollToNotes(Microsoft.Maui.Controls.Element element) {
        ScrollToNotes?.Invoke(element);
    }

    private void HandleSelectAlternatePart(object? sender, EventArgs e) {
        // Re-raised with this component as sender and no event data.
        SelectAlternatePart?.Invoke(this, null);
    }

    /// <summary>
    /// Saves the given fields, passes the returned job to the penalty component, then copies only
    /// the finalCommission fields onto the local job so other unsaved edits survive. Any error is
    /// shown as an alert, and the overlay is hidden in every case.
    /// </summary>
    private async void HandleUpdateCommission(List<UpdateFieldData> fields) {
        try {
            App.LoadingOverlay.Show("Updating Commission");
            var updatedQualityOrderWorkflowJob = await Entities.UpdateEntity<QualityOrderWorkflowJob>(_qualityOrderWorkflowJob._id, fields);
            _qualityOrderWorkflowJobPenaltyComponent.UpdateJob(updatedQualityOrderWorkflowJob);
            _qualityOrderWorkflowJob.finalCommissionApproved  = updatedQualityOrderWorkflowJob.finalCommissionApproved;
            _qualityOrderWorkflowJob.finalCommissionPenalty   = updatedQualityOrderWorkflowJob.finalCommissionPenalty;
            _qualityOrderWorkflowJob.finalCommission          = updatedQualityOrderWorkflowJob.finalCommission;
            _qualityOrderWorkflowJob.finalCommissionTimestamp = updatedQualityOrderWorkflowJob.finalCommissionTimestamp;
            _qualityOrderWorkflowJob.finalCommissionNotes     = updatedQualityOrderWorkflowJob.finalCommissionNotes;
            _qualityOrderWorkflowJob.finalCommissionUpdated   = updatedQualityOrderWorkflowJob.finalCommissionUpdated;
        } catch (Exception ex) {
            await App.DisplayAlert("Error", ex.Message, "OK");
        } finally {
            App.LoadingOverlay.Hide();
        }
    }

    /// <summary>
    /// Asks for confirmation only when ChangeCount is above zero, e.g. "discard 1 change" or
    /// "discard 3 changes". Once accepted or not needed, it deletes every pending local upload for
    /// the job and its questions, then raises Cancel.
    /// </summary>
    private async void HandleCancelBoxedLabelClicked() {
        var changes = ChangeCount;
        // Collected before the prompt, from the same lists ChangeCount reads.
        var fileNamesToRemove = new List<string>();
        fileNamesToRemove.AddRange(_qualityOrderWorkflowJob.FileNamesToUpload);
        foreach (var q in _qualityOrderWorkflowJob.qualityOrderWorkflowJobQuestions) {
            fileNamesToRemove.AddRange(q.FileNamesToUpload);
        }
        var message = $"Are you sure you'd like to discard {changes} change{(changes == 1 ? "" : "s")}?";
        if (changes <= 0 || await App.DisplayAlert("Confirm Cancel", message, "YES", "NO")) {
            App.LoadingOverlay.Show("Cleaning up");
            foreach (var fileName in fileNamesToRemove) {
                await App.CrossStorage.DeleteFile(fileName);
            }
            App.LoadingOverlay.Hide();
            Cancel?.Invoke(this, new QualityOrderWorkflowForm.CommonEventArgs {
                QualityOrderWorkflowJob = _qualityOrderWorkflowJob
            });
        }
    }

    private void HandleSubmitBoxedLabelClicked() {
        DoSubmit();
    }

    /// <summary>
    /// Returns true only when the user cancels, meaning stop. It returns false when nothing needs
    /// approval or after the request is recorded and persisted. Example message for 2 questions,
    /// immediate: "2 answers require immediate approval."
    /// </summary>
    private async Task<bool> ShowApprovalModalIfNeeded(bool isImmediate = false, string? forQualityOrderWorkflowJobQuestionAnswerID = null) {
        var (kind, roleID, qualityOrderWorkflowJobQuestionIDs) = GetHighestPriorityApprovalKind(forQualityOrderWorkflowJobQuestionAnswerID);
        if (qualityOrderWorkflowJobQuestionIDs == null || qualityOrderWorkflowJobQuestionIDs.Count == 0) {
            return false;
        }

        // Status is not set here; the modal receives the approval with "Role" and the message.
        var approval = new QualityOrderApproval {
            kind = kind,
            qualityOrderWorkflowJob_id = _qualityOrderWorkflowJob._id,
            qualityOrderWorkflowJobQuestion_ids = qualityOrderWorkflowJobQuestionIDs,
            site_id = App.CurrentSiteUser.site_id,
            timestamp = Utils.NowMilliseconds(),
            role_id = roleID
        };
        var message = $"{qualityOrderWorkflowJobQuestionIDs.Count} answer{(qualityOrderWorkflowJobQuestionIDs.Count == 1 ? "" : "s")} require{(qualityOrderWorkflowJobQuestionIDs.Count == 1 ? "s" : "")}{(isImmediate ? " immediate" : "")} approval. Please enter any additional notes and photos.";
        var result = await App.ShowModal(new RequestApprovalActionModal(approval, "Role", message));
        if (result.IsCancelled) {
            return true;
        }
        // Photos picked in the modal join the job-level upload list.
        _qualityOrderWorkflowJob.FileNamesToUpload.AddRange(result.FileNamesToUpload);
        // Adding to the shared list ties these questions to an approval, so the next
        // GetHighestPriorityApprovalKind call skips them.
        _qualityOrderApprovals.Add(approval);
        await Persist();
        return false;
    }

    /// <summary>
    /// Shown only for a complete job flagged for the paid-performance prompt; cancelling returns
    /// true and stops the submit.
    /// </summary>
    private async Task<bool> ShowPromptPaidPerformanceModal() {
        if (!_qualityOrderWorkflowJob.isComplete) return false;
        if (!_qualityOrderWorkflowJob.promptPaidPerformance) return false;
        var modal = new CommissionModal { QualityOrderWorkflowJob = _qualityOrderWorkflowJob };
        var result = await App.ShowModal(modal);
        return result.IsCancelled;
    }

    /// <summary>
    /// isComplete is set true only when this job has no pending approval, no selected answer still
    /// needs an approval, and the job's IsComplete property is true. Pending approvals are matched
    /// by job ID alone.
    /// </summary>
    private void UpdateIsComplete() {
        var jobId = _qualityOrderWorkflowJob._id;
        var isUnapprovedPending  = _qualityOrderApprovals.Where(i => i.qualityOrderWorkflowJob_id == jobId).Any(i => i.status == "Pending");
        var (_,_,ids)            = GetHighestPriorityApprovalKind();
        var isUngatheredPending  = ids?.Count > 0;
        _qualityOrderWorkflowJob.isComplete =
            !isUngatheredPending &&
            !isUnapprovedPending &&
            _qualityOrderWorkflowJob.IsComplete;
    }

    private async Task UpdateNotesAndPhotos() {
        var qualityOrderWorkflowJob = _qualityOrderWorkflowJob;
        // The modal gets new lists from ToList, so the job's lists change only after the result is
        // accepted.
        var modal = new AddNotesPhotosActionModal {
            Notes = qualityOrderWorkflowJob.notes,
            FileNamesToUpload = qualityOrderWorkflowJob.FileNamesToUpload.ToList(),
            PhotoFileIDsToRemove = qualityOrderWorkflowJob.PhotoFileIDsToRemove.ToList(),
            PhotoFileIDs = qualityOrderWorkflowJob.photoFile_ids.ToList()
        };
        var result = await App.ShowModal(modal);
        if (result.IsCancelled) return;
        // A cancelled modal or any null result leaves the job untouched.
        if (result.Notes == null || result.FileNamesToUpload == null || result.PhotoFileIDsToRemove == null) return;
        qualityOrderWorkflowJob.notes = result.Notes;
        // Both lists are replaced wholesale with the modal's result.
        qualityOrderWorkflowJob.FileNamesToUpload.Clear();
        qualityOrderWorkflowJob.PhotoFileIDsToRemove.Clear();
        qualityOrderWorkflowJob.FileNamesToUpload.AddRange(result.FileNamesToUpload);
        qualityOrderWorkflowJob.PhotoFileIDsToRemove.AddRange(result.PhotoFileIDsToRemove);
        // Persists first, then redraws the area from the updated job.
        await Persist();
        DrawNotesAndPhotosArea();
    }

    private void UpdateSubmitBoxedLabel() {
        // The same button pauses an incomplete job and completes a finished one; DoSubmit handles
        // both.
        _submitBoxedLabel.Label.Text = _qualityOrderWorkflowJob.isComplete ? "Complete" : "Pause";
    }

    /// <summary>
    /// The card background uses the border color, so the 1-unit spacing between children and
    /// between the two buttons shows it as separators.
    /// </summary>
    public void RefreshStyles(Styles.Theme theme) {
        Stroke = theme.BorderColor;
        BackgroundColor = theme.BorderColor;

        _approvalsStackLayout.BackgroundColor                   = theme.TableRowColor;

        _notesAndPhotosStackLayout.BackgroundColor              = theme.TableRowShade1Color;

        _notesBoxedLabel.BackgroundColor                        = Microsoft.Maui.Graphics.Colors.Transparent;
        _notesBoxedLabel.Label.FontSize                         = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label));

        _imageList.ScrollView.BackgroundColor                   = Microsoft.Maui.Graphics.Colors.Transparent;
        _imageList.BottomStackLayout.BackgroundColor            = Microsoft.Maui.Graphics.Colors.Transparent;

        _addNotesAndImagesIconButton.Label.TextColor            = theme.TextColor;

        _buttonGrid.BackgroundColor                             = Microsoft.Maui.Graphics.Colors.Transparent;
        _headerGrid.BackgroundColor                             = theme.TableHeaderColor;

        _jobNameBoxedLabel.Label.TextColor                      = theme.TextColor;
        _jobNameBoxedLabel.Label.FontSize                       = Styles.HeaderFontSize(typeof(Microsoft.Maui.Controls.Label));

        _lastUpdatedBoxedLabel.Label.TextColor                  = theme.TextColor;
        _lastUpdatedBoxedLabel.Label.FontSize                   = Styles.SmallContentFontSize(typeof(Microsoft.Maui.Controls.Label));

        _cancelBoxedLabel.BackgroundColor                       = theme.TableFooterColor;
        _cancelBoxedLabel.Label.TextColor                       = theme.TextColor;
        _cancelBoxedLabel.Label.FontSize                        = Styles.HeaderFontSize(typeof(Microsoft.Maui.Controls.Label));

        _submitBoxedLabel.BackgroundColor                       = theme.TableFooterColor;
        _submitBoxedLabel.Label.TextColor                       = theme.TextColor;
        _submitBoxedLabel.Label.FontSize                        = Styles.HeaderFontSize(typeof(Microsoft.Maui.Controls.Label));
    }
}}
