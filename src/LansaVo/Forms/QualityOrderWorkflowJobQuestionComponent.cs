/*
 * Shows one quality-order workflow question as a tappable grid of answer tiles, with an area under
 * it for notes and photos. It also puts a shaded overlay on top once approvals cover the question.
 * Tapping an answer goes to HandleAnswerClicked, which runs the answer's actions through
 * DoActions, toggles the selection, then calls Persist and DrawActionArea to rebuild the notes and
 * photo area. Tapping the notes or a photo runs the same actions again for the answer already
 * selected. The host must set Persist before any tap, and GetImmediateApproval before an answer
 * with an approval action is chosen, because both delegates are called directly. RefreshStyles
 * recolours the tiles from each answer's isSelected flag, so the model objects are the shared
 * state between the handlers and the styling.
 */
using LansaVo.Components;
using LansaVo.Datatier.Maindefs;
using LansaVo.Dialogs;
using LansaVo.Interfaces;
using LansaVo.Modals.Actions;
using Microsoft.Maui.Controls.Shapes;

namespace LansaVo.Forms
{
    public class QualityOrderWorkflowJobQuestionComponent : ContentView, IStyleable
    {
        private bool _isPartOfCurrentJob;
        private QualityOrderWorkflowJobQuestion _qualityOrderWorkflowJobQuestion;
        private List<QualityOrderApproval> _qualityOrderApprovals;
        private readonly Grid _questionTextAndAnswerGrid;
        private readonly Grid _grid;
        private readonly BoxedLabel _questionTextBoxedLabel;
        private readonly List<BoxedLabel> _answerBoxedLabels;
        private readonly ImageList _imageList;
        private readonly BoxedLabel _notesBoxedLabel;
        private readonly StackLayout _stackLayout;
        private readonly StackLayout _actionsStackLayout;
        /// <summary>
        /// Added to the same grid cell after the content, so when visible it covers the question
        /// with a translucent shade.
        /// </summary>
        private readonly ContentView _disabledContentView;

        /// <summary>
        /// Raised after persisting when a chosen answer's actions included an approval-and-pause
        /// kind and the approval was not cancelled.
        /// </summary>
        public EventHandler? NeededImmediateApproval;
        public EventHandler? SelectAlternatePart;
        /// <summary>
        /// Receives the selected answer's _id; a true result means the approval was cancelled and
        /// the selection is abandoned.
        /// </summary>
        public Func<string, Task<bool>>? GetImmediateApproval;
        public Func<Task>? Persist;

        public QualityOrderWorkflowJobQuestionComponent(
            QualityOrderWorkflowJobQuestion qualityOrderWorkflowJobQuestion,
            List<QualityOrderApproval> qualityOrderApprovals,
            bool isPartOfCurrentJob
        )
        {
            _answerBoxedLabels = new List<BoxedLabel>();

            // Questions outside the current job are dimmed, and their answer tiles get no tap
            // handler below.
            Opacity = isPartOfCurrentJob
                ? 1
                : 0.4f;

            _qualityOrderApprovals = qualityOrderApprovals;
            _isPartOfCurrentJob = isPartOfCurrentJob;

            HorizontalOptions = LayoutOptions.FillAndExpand;

            _qualityOrderWorkflowJobQuestion = qualityOrderWorkflowJobQuestion;

            _questionTextBoxedLabel = new BoxedLabel()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Label = { Text = qualityOrderWorkflowJobQuestion.text, Margin = 10 },
            };

            List<View> questionTextAndAnswerChildren = new List<View>()
            {
                _questionTextBoxedLabel
            };

            List<GridLength> columnDefinitions = new List<GridLength>()
            {
                GridLength.Star,
            };

            List<GridLength> rowDefinitions = new List<GridLength>()
            {
                GridLength.Auto,
            };

            // Sorts the model's answer list in place, so tiles, selection toggling and later
            // redraws all follow sortOrder.
            _qualityOrderWorkflowJobQuestion.qualityOrderWorkflowJobQuestionAnswers.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));

            int answerCount = _qualityOrderWorkflowJobQuestion.qualityOrderWorkflowJobQuestionAnswers.Count;

            foreach (var qualityOrderWorkflowJobQuestionAnswer in _qualityOrderWorkflowJobQuestion.qualityOrderWorkflowJobQuestionAnswers)
            {
                BoxedLabel boxedLabel = new BoxedLabel()
                {
                    Label = {
                        Text = qualityOrderWorkflowJobQuestionAnswer.text,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(10, 20)
                    },
                    Data = qualityOrderWorkflowJobQuestionAnswer
                };

                if (isPartOfCurrentJob)
                {
                    // Only answers of the current job respond to taps; others are display-only.
                    boxedLabel.GestureRecognizers.OnTap(() => HandleAnswerClicked(boxedLabel));
                }

                _answerBoxedLabels.Add(boxedLabel);

                questionTextAndAnswerChildren.Add(boxedLabel);
            }

            // With more than three answers, the grid uses two fixed answer columns and wraps onto
            // extra rows; otherwise each answer gets its own column on one row. Columns are 100
            // wide on tablets and 80 elsewhere, after the star column for the question text.
            if (answerCount > 3)
            {
                columnDefinitions.Add(Device.Idiom == TargetIdiom.Tablet ? 100 : 80);
                columnDefinitions.Add(Device.Idiom == TargetIdiom.Tablet ? 100 : 80);
            }
            else
            {
                // With zero answers only the star column remains, and the question text fills the
                // grid alone.
                for (int i = 0; i < answerCount; ++i)
                {
                    columnDefinitions.Add(Device.Idiom == TargetIdiom.Tablet ? 100 : 80);
                }
            }

            int rowCount = 1;
            if (answerCount > 3)
            {
                // Two answers per row, rounded up: 5 answers give ceil(2.5) = 3 rows, 4 answers
                // give 2.
                rowCount = (int)Math.Ceiling(answerCount / 2f);
            }

            for (int i = 0; i < rowCount - 1; ++i)
            {
                rowDefinitions.Add(GridLength.Auto);
            }

            _questionTextAndAnswerGrid = new Grid()
            {
                RowSpacing = 1,
                ColumnSpacing = 1,
                Margin = 0,
                Padding = 0,
                ColumnDefinitions = ViewUtils.ColumnDefinitions(columnDefinitions.ToArray()),
                RowDefinitions = ViewUtils.RowDefinitions(rowDefinitions.ToArray()),
            };

            // Cells per row include the question column, so the wrapped layout uses 3 and the
            // single-row layout uses 1 + answerCount.
            int questionTextAndAnswerChildrenPerRow = answerCount > 3
                ? 3
                : questionTextAndAnswerChildren.Count;

            for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
            {
                for (int colIndex = 0; colIndex < questionTextAndAnswerChildrenPerRow; ++colIndex)
                {
                    // Column 0 below the first row belongs to the question text, which spans all
                    // rows, so those cells are skipped.
                    if (rowIndex > 0 && colIndex == 0)
                    {
                        continue;
                    }

                    // Each row after the first holds perRow - 1 answers. With 5 answers, row 1
                    // reads indices 3 and 4 and row 2 reads 5 and 6. Index 6 is past the 6
                    // children and is skipped, leaving the last answer alone in column 1.
                    int index = (rowIndex * (questionTextAndAnswerChildrenPerRow - 1)) + colIndex;

                    if (index < questionTextAndAnswerChildren.Count)
                    {
                        var view = questionTextAndAnswerChildren[index];

                        // The question label is placed with AddWithSpan and rowCount only when
                        // there are several rows; in the single-row layout it is a plain cell.
                        if (rowIndex == 0 && colIndex == 0 && rowCount > 1)
                        {
                            _questionTextAndAnswerGrid.AddWithSpan(view, rowIndex, colIndex, rowCount);
                        }
                        else
                        {
                            _questionTextAndAnswerGrid.Add(view, colIndex, rowIndex);
                        }
                    }
                }
            }

            _notesBoxedLabel = new BoxedLabel() { };
            // Tapping the notes reopens the selected answer's actions so notes and photos can be
            // edited.
            _notesBoxedLabel.GestureRecognizers.OnTap(DoActionsForSelectedAnswer);

            _imageList = new ImageList()
            {
                IsVisible = false,
            };

            _imageList.TopStackLayout.HeightRequest = 100;
            _imageList.TopStackLayout.Margin = 0;
            _imageList.TopStackLayout.Spacing = 10;

            // Photos are added only through the actions modal, so the list's own camera button is
            // hidden.
            _imageList.TakePhotoButton.IsVisible = false;
            _imageList.ImageCountLabel.Margin = new Thickness(0, 10, 0, 0);

            // Tapping the photo strip's background also reopens the selected answer's actions.
            _imageList.BottomStackLayout.GestureRecognizers.OnTap(DoActionsForSelectedAnswer);

            _grid = new Grid()
            {
                BackgroundColor = Colors.Transparent,
                Margin = 0,
                Padding = 0,
                ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star),
                RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star),
            };

            _grid.Add(
                (_stackLayout = new StackLayout() {
                    Spacing = 0,
                    Children = {
                        {
                            _questionTextAndAnswerGrid
                        },
                        {
                            (_actionsStackLayout = new StackLayout() {
                                BackgroundColor = Colors.Transparent,
                                Spacing = 10,
                                Padding = 10,
                                Children = {
                                    {
                                        _notesBoxedLabel
                                    },
                                    {
                                        _imageList
                                    }
                                }
                            })
                        }
                    }
                }),
                0, 0
            );

            _grid.Add(
                (_disabledContentView = new ContentView()
                {
                    Padding = 0,
                    BackgroundColor = Colors.Transparent,
                    IsVisible = false,
                    Opacity = 0.7f,
                }),
                0, 0
            );

            Content = _grid;

            // Fills the notes and photo area from the question's current state before first
            // display.
            DrawActionArea();

            // Registers for later theme changes, then applies the current theme immediately.
            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        /// <summary>
        /// Returns (proceed, immediateApprovalNeeded). proceed is false when a modal or the
        /// approval is cancelled, and the caller then leaves the selection unchanged. An answer
        /// that is null or has no actions yields (true, false). Actions run in two passes. The
        /// first collects modal results without touching the question, so a cancel part-way leaves
        /// nothing half-applied. The second writes the collected results to the question.
        /// </summary>
        private async Task<(bool, bool)> DoActions(QualityOrderWorkflowJobQuestionAnswer selectedAnswer)
        {
            if (selectedAnswer?.HasActions != true)
            {
                return (true, false);
            }

            QualityOrderWorkflowJobQuestion? question = _qualityOrderWorkflowJobQuestion;

            // Copies the actions before sorting so the answer's own collection keeps its order.
            List<QualityOrderWorkflowJobQuestionAnswerAction> actions = selectedAnswer?.QualityOrderWorkflowJobQuestionAnswerActions.ToList() ?? new List<QualityOrderWorkflowJobQuestionAnswerAction>();
            actions.Sort((a, b) => a.sortOrder.CompareTo(b.sortOrder));

            List<KeyValuePair<string, object>> actionResult = new List<KeyValuePair<string, object>>();
            
            bool immediateApprovalNeeded = false;
            
            foreach (var action in actions)
            {
                string qualityResponseActionKind_id = action.qualityResponseActionKind_id;

                switch(qualityResponseActionKind_id)
                {
                    // The modal is seeded with the question's current notes, pending uploads,
                    // pending removals and existing photo IDs, so it edits the existing state
                    // rather than starting empty.
                    case QualityResponseActionKind.addNotesPhotos:
                        {
                            AddNotesPhotosActionModal addNotesPhotosModal = new AddNotesPhotosActionModal();
                            addNotesPhotosModal.Notes = question.notes;
                            addNotesPhotosModal.FileNamesToUpload = question.FileNamesToUpload.ToList();
                            addNotesPhotosModal.PhotoFileIDsToRemove = question.PhotoFileIDsToRemove.ToList();
                            addNotesPhotosModal.PhotoFileIDs = question.photoFile_ids.ToList();

                            AddNotesPhotosActionModalResult result = await App.ShowModal<AddNotesPhotosActionModalResult>(addNotesPhotosModal);

                            if (result.IsCancelled)
                            {
                                return (false, false);
                            }

                            // A result without both file lists is not recorded, so the second pass
                            // leaves the question's notes and photos as they were.
                            if (result.FileNamesToUpload != null && result.PhotoFileIDsToRemove != null)
                            {
                                actionResult.Add(new KeyValuePair<string, object>(qualityResponseActionKind_id, result));
                            }
                        }
                        break;
                    case QualityResponseActionKind.notifySalesperson:
                        {
                            NotifySalesActionModal notifySalesModal = new NotifySalesActionModal();
                            notifySalesModal.Notes = question.notes;

                            NotifySalesActionModalResult result = await App.ShowModal<NotifySalesActionModalResult>(notifySalesModal);

                            if (result.IsCancelled)
                            {
                                return (false, false);
                            }

                            actionResult.Add(new KeyValuePair<string, object>(
                                qualityResponseActionKind_id,
                                result
                            ));
                        }
                        break;
                    // Both approval kinds only set a flag; the approval request is made once,
                    // after every modal has been confirmed.
                    case QualityResponseActionKind.getApprovalRoleAndPause:
                    case QualityResponseActionKind.getApprovalSalespersonAndPause:
                        {
                            immediateApprovalNeeded = true;
                        }
                        break;
                    case QualityResponseActionKind.stop:
                        {
                            // Stop collects no data; its prompt runs in the second pass, after
                            // approval.
                            actionResult.Add(new KeyValuePair<string, object>(qualityResponseActionKind_id, null));
                        }
                        break;
                }
            }

            if (immediateApprovalNeeded)
            {
                // Called only when an approval kind was present, so GetImmediateApproval must be
                // set whenever an answer carries such an action.
                bool isApprovalCancelled = await GetImmediateApproval(selectedAnswer._id);
                if (isApprovalCancelled)
                {
                    return (false, false);
                }
            }

            // Tracks whether a notify-salesperson result has been applied yet. An addNotesPhotos
            // entry writes this current value, so the result depends on the sortOrder of the two
            // actions. If notify comes first, notifySales stays true. If notes come first, it is
            // set false and then true. Whichever entry comes later also decides question.notes.
            bool notifySales = false;
            
            foreach (var result in actionResult)
            {
                switch (result.Key)
                {
                    case QualityResponseActionKind.addNotesPhotos:
                        {
                            AddNotesPhotosActionModalResult addNotesPhotosResult = (AddNotesPhotosActionModalResult)result.Value;
                            question.notifySales = notifySales;
                            question.notes = addNotesPhotosResult.Notes;
                            // The pending lists are cleared and refilled from the modal, so the
                            // modal's lists replace the previous pending uploads and removals
                            // rather than adding to them.
                            question.FileNamesToUpload.Clear();
                            question.PhotoFileIDsToRemove.Clear();
                            question.FileNamesToUpload.AddRange(addNotesPhotosResult.FileNamesToUpload);
                            question.PhotoFileIDsToRemove.AddRange(addNotesPhotosResult.PhotoFileIDsToRemove);
                        }
                        break;
                    case QualityResponseActionKind.notifySalesperson:
                        {
                            NotifySalesActionModalResult notifySalesActionModalResult = (NotifySalesActionModalResult)result.Value;
                            notifySales = true;
                            question.notes = notifySalesActionModalResult.Notes;
                            question.notifySales = notifySales;
                        }
                        break;
                    case QualityResponseActionKind.stop:
                        {
                            int count = App.CurrentAlternateParts.Count;
                            if(count == 0)
                            {
                                // With no alternate parts the prompt is skipped, and the loop
                                // moves on to the next result.
                                continue;
                            }
                            
                            string message = "Would you like to use an alternate part? ";
                            // For example, a count of 1 gives "1 is available." and a count of 2
                            // gives "2 are available."
                            message += $"{count} {(count == 1 ? "is" : "are")} available.";

                            Dialog.Result dialogResult = await App
                                .DisplayAlert("Stop Action", message, "YES", "NO");

                            // Dialog.Result is used directly as a condition; the YES answer raises
                            // SelectAlternatePart with null event args.
                            if (dialogResult)
                            {
                                SelectAlternatePart?.Invoke(this, null);
                            }
                        }
                        break;
                }
            }

            return (true, immediateApprovalNeeded);
        }

        /// <summary>
        /// Tap handler for the notes, the photo strip and each photo. It reruns the selected
        /// answer's actions, then persists and redraws. The proceed flag from DoActions is not
        /// checked, so Persist and the redraw also run after a cancel. With no selected answer
        /// DoActions returns at once, and only the persist and redraw happen.
        /// </summary>
        private async void DoActionsForSelectedAnswer()
        {
            QualityOrderWorkflowJobQuestionAnswer? selectedAnswer = _qualityOrderWorkflowJobQuestion.SelectedAnswer;

            await DoActions(selectedAnswer);
            await Persist();
            await DrawActionArea();
        }

        public async Task DrawActionArea()
        {
            // Every view change happens inside the main-thread callback, so DrawActionArea can be
            // awaited from any thread.
            await Utils.RunOnMainThread(async () => {
                QualityOrderWorkflowJobQuestion? question = _qualityOrderWorkflowJobQuestion;

                _notesBoxedLabel.IsVisible = !String.IsNullOrWhiteSpace(question.notes);
                _notesBoxedLabel.Label.Text = question.notes;
                
                _imageList.IsVisible = question.HasPhotos;

                string questionID = _qualityOrderWorkflowJobQuestion._id;
                // A lazy query over the approvals that list this question's _id; it is evaluated
                // again by each Any and All below.
                var thisQuestionApprovals = _qualityOrderApprovals.Where(i => i.qualityOrderWorkflowJobQuestion_ids.Contains(questionID));

                // The actions area is shown only when the notes or the photo list is visible, so
                // an empty bordered box never appears.
                _actionsStackLayout.IsVisible = ViewUtils.Any(ve => ve.IsVisible,
                    _notesBoxedLabel,
                    _imageList
                );

                // The overlay appears only for the current job, only when at least one approval
                // covers this question, and only when all of those approvals have an ID that
                // Maindefs.isIDNull rejects. Without the Any check, All would be true for an empty
                // set.
                _disabledContentView.IsVisible =
                    _isPartOfCurrentJob &&
                    thisQuestionApprovals.Any() &&
                    thisQuestionApprovals.All(i => !Maindefs.isIDNull(i._id));

                List<UniqueImage> images = new List<UniqueImage>();

                // Existing photos come first and pending uploads after them. Photos marked for
                // removal are left out, so removals show before they are persisted.
                foreach (var photoFileID in question.photoFile_ids)
                {
                    if (question.PhotoFileIDsToRemove.Contains(photoFileID))
                    {
                        continue;
                    }
                    else
                    {
                        // An image already shown under this key is reused; only new images are
                        // created and given the tap handler, so redraws do not stack handlers.
                        UniqueImage? image = _imageList.Find(photoFileID);
                        if (image != null)
                        {
                            images.Add(image);
                        }
                        else
                        {
                            image = UniqueImage.FromLocalOrRemote(photoFileID);
                            image.GestureRecognizers.OnTap(DoActionsForSelectedAnswer);
                            images.Add(image);
                        }
                    }
                }

                foreach (var fileName in question.FileNamesToUpload)
                {
                    UniqueImage? image = _imageList.Find(fileName);
                    if (image != null)
                    {
                        images.Add(image);
                    }
                    else
                    {
                        image = UniqueImage.FromLocal(fileName);
                        image.GestureRecognizers.OnTap(DoActionsForSelectedAnswer);
                        images.Add(image);
                    }
                }

                // Patch receives the complete desired list in display order.
                await _imageList.Patch(images);
            });
        }

        /// <summary>
        /// Tapping the selected answer deselects it without running its actions. Tapping another
        /// answer runs its actions first, and a cancel returns before anything changes.
        /// </summary>
        private async void HandleAnswerClicked(BoxedLabel answerBoxedLabel)
        {
            QualityOrderWorkflowJobQuestionAnswer? selectedAnswer = (QualityOrderWorkflowJobQuestionAnswer)answerBoxedLabel.Data;

            bool actionResult;
            bool neededImmediateApproval;

            if (selectedAnswer.isSelected)
            {
                actionResult = true;
                neededImmediateApproval = false;
            }
            else
            {
                (actionResult, neededImmediateApproval) = await DoActions(selectedAnswer);
            }

            if (!actionResult)
            {
                return;
            }

            foreach (var i in _qualityOrderWorkflowJobQuestion.qualityOrderWorkflowJobQuestionAnswers)
            {
                // The tapped answer flips and every other answer is cleared, so at most one answer
                // is selected.
                i.isSelected = (i == selectedAnswer) ? !i.isSelected : false;
            }

            Styles.RefreshStyles(this);

            // Persist runs before NeededImmediateApproval is raised, so handlers of that event see
            // the saved selection.
            await Persist();

            if (neededImmediateApproval)
            {
                NeededImmediateApproval?.Invoke(this, null);
            }

            await DrawActionArea();
        }

        /// <summary>
        /// Theme callback from Styles; it runs at construction and again after every selection
        /// change.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            BackgroundColor = Colors.Transparent;
            _questionTextAndAnswerGrid.BackgroundColor = Colors.Transparent;
            _disabledContentView.BackgroundColor = theme.TableRowShade1Color;
            _actionsStackLayout.BackgroundColor = theme.TableRowShade1Color;

            _stackLayout.BackgroundColor = Colors.Transparent;

            _notesBoxedLabel.BackgroundColor = Colors.Transparent;

            _notesBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));

            _imageList.ScrollView.BackgroundColor = Colors.Transparent;
            _imageList.BottomStackLayout.BackgroundColor = Colors.Transparent;

            _questionTextBoxedLabel.BackgroundColor = theme.TableRowColor;
            _questionTextBoxedLabel.Label.TextColor = theme.TextColor;
            _questionTextBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));

            foreach (var boxedLabel in _answerBoxedLabels)
            {
                // Selected answers use the theme's selected colour and all others the row colour;
                // Data always holds the answer set in the constructor.
                boxedLabel.BackgroundColor = (boxedLabel.Data as QualityOrderWorkflowJobQuestionAnswer).isSelected ? theme.TableSelectedColor : theme.TableRowColor;
                boxedLabel.Label.TextColor = theme.TextColor;
                boxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
            }
        }
    }
}
