/*
 * Shows one quality order's workflow as a column: an alert strip, a header, and one job component
 * for each workflow job, all inside a scroll view. The host sets QualityOrder,
 * QualityOrderWorkflow, AlternateParts, Persist and the event handlers, then calls Draw. Job
 * components call back into the private Handle methods. Those methods fill in the form's order and
 * workflow and raise the form's own Cancel, Submit or UseAlternatePart, or ask the user to confirm
 * first. Hide and Draw both start with Clear, so each Draw rebuilds every child view from the
 * current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Datatier.Maindefs;
using LansaVo.Modals;
using Microsoft.Maui.Controls;

namespace LansaVo.Forms
{
    public class QualityOrderWorkflowForm : Form, Interfaces.IStyleable
    {
        public class UseAlternatePartEventArgs : CommonEventArgs
        {
            public string AlternatePartID;
            public string Reason;
            public string AlternatePartReasonID;
        }

        /// <summary>
        /// Base arguments for all the form's events. The job component supplies
        /// QualityOrderWorkflowJob, and the form fills in the order and workflow before raising the
        /// event.
        /// </summary>
        public class CommonEventArgs : EventArgs
        {
            public QualityOrder QualityOrder;
            public QualityOrderWorkflow QualityOrderWorkflow;
            public QualityOrderWorkflowJob QualityOrderWorkflowJob;
        }

        public QualityOrder QualityOrder;
        public QualityOrderWorkflow QualityOrderWorkflow;

        public EventHandler<UseAlternatePartEventArgs> UseAlternatePart;
        public EventHandler<CommonEventArgs> Cancel;
        public EventHandler<CommonEventArgs> Submit;
        /// <summary>
        /// Save callback passed to every job component through HandlePersist. It must be assigned
        /// before any component calls it, because HandlePersist invokes it without a null check.
        /// </summary>
        public Func<QualityOrder, QualityOrderWorkflow, Task> Persist;

        public List<AlternatePart> AlternateParts
        {
            get
            {
                return _alternateParts;
            }
            // Keeps only the parts whose interchangeCode matches the current order's, so
            // QualityOrder must be set first. For example, parts with codes A, A and B on an order
            // with code A leave two parts. Assigning null throws from Where.
            set
            {
                _alternateParts = value.Where(i => i.interchangeCode == QualityOrder.interchangeCode).ToList();
            }
        }

        /// <summary>
        /// Sums the change counts of the job components flagged as current. Draw marks at most the
        /// one job whose reference equals the resolved current job, so the result is that
        /// component's count, or 0 when no job is current or nothing has been drawn.
        /// </summary>
        public int ChangeCount
        {
            get
            {
                return _jobComponents.Where(i => i.IsCurrent).Sum(i => i.ChangeCount);
            }
        }

        private bool firstShowing;

        private readonly ScrollView _scrollView;
        private readonly StackLayout _alertStackLayout;
        private readonly StackLayout _innerLayout;
        private readonly StackLayout _outerLayout;
        private readonly List<QualityOrderWorkflowJobComponent> _jobComponents;

        private QualityOrderWorkflowHeaderComponent _qualityOrderWorkflowHeaderComponent;

        private List<AlternatePart> _alternateParts;

        #region Initializing

        /// <summary>
        /// Creates the alert strip and the scroll view once and reuses them. Draw re-attaches both
        /// to the freshly cleared layouts on every call. The outer layout is the form's content.
        /// </summary>
        public QualityOrderWorkflowForm()
        {
            firstShowing = true;
            _jobComponents = new List<QualityOrderWorkflowJobComponent>();
            _alternateParts = new List<AlternatePart>();

            StackLayout outerLayout = new StackLayout()
            {
                Spacing = 10,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            _outerLayout = outerLayout;
            Content = outerLayout.FillAndExpand();

            var alertStackLayout = new StackLayout()
            {
                Spacing = 0,
                Margin = 0,
            };
            _alertStackLayout = alertStackLayout;

            StackLayout innerLayout = new StackLayout()
            {
                Spacing = 10,
                Margin = 10,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            _innerLayout = innerLayout;

            _scrollView = new ScrollView()
            {
                Content = innerLayout,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Styles.RegisterStylable(this);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Detaches every child, including the reused alert strip and scroll view, and forgets the
        /// job components. ChangeCount then reads 0, and ScrollToCurrentJob has nothing to scroll
        /// to until Draw runs again.
        /// </summary>
        private void Clear()
        {
            _outerLayout.Children.Clear();
            _innerLayout.Children.Clear();
            _jobComponents.Clear();
            _qualityOrderWorkflowHeaderComponent = null;
        }

        private Task HandlePersist()
        {
            return Persist(QualityOrder, QualityOrderWorkflow);
        }

        /// <summary>
        /// Starts an animated scroll that is not awaited, so the caller continues before the scroll
        /// finishes.
        /// </summary>
        private void HandleScrollToNotes(Element element)
        {
            _scrollView.ScrollToAsync(element, ScrollToPosition.MakeVisible, true);
        }

        private void HandleCancel(object sender, CommonEventArgs e)
        {
            e.QualityOrder = QualityOrder;
            e.QualityOrderWorkflow = QualityOrderWorkflow;
            Cancel?.Invoke(this, e);
        }

        /// <summary>
        /// Resolves to true when the user may continue. Users without the commissions permission
        /// always pass. Otherwise jobs are walked in list order up to, but not including, the
        /// current job, and the first earlier job that has promptPaidPerformance set but is not
        /// finalCommissionUpdated triggers a YES/NO prompt whose answer is returned. For example,
        /// J1 (prompt, not updated) followed by current J2 asks once. If the user lacks the current
        /// job's kind, no job matches and every job is checked.
        /// </summary>
        private async Task<bool> HandleEnsureCommissionsUpdated()
        {
            if (!App.UserHasPermission(PermissionID.orderManagerCommissions))
            {
                return true;
            }

            // The current job counts only if the signed-in site user has its job kind. This
            // matches the lookup in Draw.
            QualityOrderWorkflowJob currentQualityOrderWorkflowJob = QualityOrderWorkflow.qualityOrderWorkflowJobs.Where(i => App.CurrentSiteUser.HasJobKind(i.qualityJobKind_id)).ToList().FirstOrDefault(i => i._id == QualityOrder.currentQualityOrderWorkflowJob_id);

            foreach (var qualityOrderWorkflowJob in QualityOrderWorkflow.qualityOrderWorkflowJobs)
            {
                if (qualityOrderWorkflowJob.promptPaidPerformance)
                {
                    if (qualityOrderWorkflowJob == currentQualityOrderWorkflowJob)
                    {
                        break;
                    }

                    if (!qualityOrderWorkflowJob.finalCommissionUpdated)
                    {
                        return await App.DisplayAlert("Notice", "You have commissions that need updated. Would you like to continue anyways?", "YES", "NO");
                    }
                }
            }
            return true;
        }

        private async void HandleSelectAlternatePart(object sender, EventArgs e)
        {
            // Offers the alternate parts already filtered to this order's interchange code. The
            // modal is reached from a job component or by tapping the alert.
            var modalResult = await App.ShowModal<SelectAlternatePartModalResult>(new SelectAlternatePartModal()
            {
                AlternateParts = AlternateParts,
                QualityOrder = QualityOrder
            });

            if (modalResult.IsCancelled)
            {
                return;
            }

            // Unlike Draw, this lookup ignores the user's job kinds. If no job carries the order's
            // current job id, the choice is dropped without raising an event.
            var currentQualityOrderWorkflowJob = QualityOrderWorkflow.qualityOrderWorkflowJobs.FirstOrDefault(i => i._id == QualityOrder.currentQualityOrderWorkflowJob_id);

            if (currentQualityOrderWorkflowJob == null)
            {
                return;
            }

            // Maindefs.NullID stands for "no reason" when the modal returned no reason object.
            string alternatePartReasonID = Maindefs.NullID;

            if (modalResult.AlternatePartReason != null)
            {
                alternatePartReasonID = modalResult.AlternatePartReason._id;
            }

            UseAlternatePart?.Invoke(this, new UseAlternatePartEventArgs()
            {
                QualityOrder = QualityOrder,
                QualityOrderWorkflow = QualityOrderWorkflow,
                QualityOrderWorkflowJob = currentQualityOrderWorkflowJob,
                AlternatePartID = modalResult.AlternatePartID,
                AlternatePartReasonID = alternatePartReasonID,
                Reason = modalResult.Reason
            });
        }

        /// <summary>
        /// The shipping-approval notice only informs the user. After OK it still raises Submit. The
        /// notice appears only when the last job in the list is already complete, the submitted job
        /// is that last job, and the order needs shipping approval it does not yet have.
        /// </summary>
        private async void HandleSubmit(object sender, CommonEventArgs e)
        {
            var qualityOrderWorkflowJob = QualityOrderWorkflow.qualityOrderWorkflowJobs.LastOrDefault();

            if (qualityOrderWorkflowJob != null && qualityOrderWorkflowJob.isComplete)
            {
                if (e.QualityOrderWorkflowJob._id == qualityOrderWorkflowJob?._id && QualityOrder.isShippingApprovalRequired && !QualityOrder.isShippingApproved)
                {
                    await App.DisplayAlert("Notice", "This part requires customer approval before shipping.", "OK");
                }
            }

            e.QualityOrder = QualityOrder;
            e.QualityOrderWorkflow = QualityOrderWorkflow;
            Submit?.Invoke(this, e);
        }

        /// <summary>
        /// Does nothing at form level. The alert components placed here register with Styles and
        /// restyle themselves.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {

        }

        /// <summary>
        /// Empties the form. Draw must be called again before it shows anything.
        /// </summary>
        public override async Task Hide()
        {
            Clear();
        }

        /// <summary>
        /// Clear must run first because DrawAlerts and DrawHeader insert at index 0 and the job
        /// components are appended. On a phone the header is inserted after the alerts, so it ends
        /// up above them inside the scrolling content.
        /// </summary>
        public void Draw()
        {
            Clear();
            DrawAlerts();
            DrawHeader();
            _outerLayout.Children.Add(_scrollView);

            // Sorts the workflow's own list in place by sortOrder. The commission check and
            // HandleSubmit's "last job" therefore see jobs in this display order.
            QualityOrderWorkflow.qualityOrderWorkflowJobs.Sort((QualityOrderWorkflowJob a, QualityOrderWorkflowJob b) => a.sortOrder.CompareTo(b.sortOrder));

            QualityOrderWorkflowJob currentQualityOrderWorkflowJob = QualityOrderWorkflow.qualityOrderWorkflowJobs.Where(i => App.CurrentSiteUser.HasJobKind(i.qualityJobKind_id)).ToList().FirstOrDefault(i => i._id == QualityOrder.currentQualityOrderWorkflowJob_id);
            // Starts as the user's permission and is cleared once the current job is reached. As a
            // result, only jobs before the current one can show a pending commissions update.
            bool canEditCommissions = App.UserHasPermission(PermissionID.orderManagerCommissions);

            string qualityOrder_id = QualityOrderWorkflow.qualityOrder_id;
            var qualityOrderApprovals = QualityOrderWorkflow.qualityOrderApprovals;
            foreach (var qualityOrderWorkflowJob in QualityOrderWorkflow.qualityOrderWorkflowJobs)
            {
                bool isCurrent = qualityOrderWorkflowJob == currentQualityOrderWorkflowJob;

                if (isCurrent)
                {
                    canEditCommissions = false;
                }

                // The snapshot is taken only the first time a job is current, so redraws keep the
                // earliest state instead of overwriting it with edits.
                if (isCurrent && qualityOrderWorkflowJob.Original == null)
                {
                    qualityOrderWorkflowJob.Original = Utils.Clone(qualityOrderWorkflowJob);
                }

                bool showPendingCommissionsUpdate = canEditCommissions && qualityOrderWorkflowJob.promptPaidPerformance;

                var qualityOrderWorkflowJobComponent = new QualityOrderWorkflowJobComponent(qualityOrder_id, qualityOrderWorkflowJob, qualityOrderApprovals, isCurrent, showPendingCommissionsUpdate)
                {
                    Cancel = HandleCancel,
                    Persist = HandlePersist,
                    ScrollToNotes = HandleScrollToNotes,
                    SelectAlternatePart = HandleSelectAlternatePart,
                    Submit = HandleSubmit,
                    EnsureCommissionsUpdated = HandleEnsureCommissionsUpdated
                };
                _innerLayout.Children.Add(qualityOrderWorkflowJobComponent);
                _jobComponents.Add(qualityOrderWorkflowJobComponent);
            }

            ScrollToCurrentJob();
        }

        /// <summary>
        /// On a phone the alert strip sits inside the scrolling content. Elsewhere it sits in the
        /// outer layout above the scroll view and stays fixed. It is removed and re-inserted at
        /// index 0 so repeated calls never add it twice.
        /// </summary>
        public void DrawAlerts()
        {
            var layout = Device.Idiom == TargetIdiom.Phone ? _innerLayout : _outerLayout;

            layout.Children.Remove(_alertStackLayout);
            _alertStackLayout.Children.Clear();

            int alternatePartsCount = AlternateParts.Count;

            if (alternatePartsCount > 0)
            {
                // For example, 1 gives "1 alternate part available" and 3 gives "3 alternate parts
                // available".
                string text = $"{alternatePartsCount} alternate part{(alternatePartsCount == 1 ? "" : "s")} available";
                QualityOrderWorkflowAlertComponent.Kind kind = QualityOrderWorkflowAlertComponent.Kind.AlternatePartsAvailable;
                _alertStackLayout.Children.Add(new QualityOrderWorkflowAlertComponent(text, kind) { Tapped = (s, e) => HandleSelectAlternatePart(this, null)});
            }

            // With no alternate parts the strip is still inserted but hidden.
            _alertStackLayout.IsVisible = _alertStackLayout.Children.Count > 0;

            layout.Children.Insert(0, _alertStackLayout);
        }

        /// <summary>
        /// Replaces any existing header at the top of the inner layout with a new one built from
        /// the current QualityOrder. It can be called on its own to refresh the header after the
        /// order changes.
        /// </summary>
        public void DrawHeader()
        {
            if (_qualityOrderWorkflowHeaderComponent != null)
            {
                _innerLayout.Children.Remove(_qualityOrderWorkflowHeaderComponent);
            }

            _qualityOrderWorkflowHeaderComponent = new QualityOrderWorkflowHeaderComponent(QualityOrder);

            _innerLayout.Children.Insert(0, _qualityOrderWorkflowHeaderComponent);
        }

        /// <summary>
        /// Scrolls on the main thread to the current job's component, or to the last component when
        /// none is current. With no components it does nothing. The one-millisecond delay yields
        /// once before the non-animated scroll, giving the just-added components a chance to be
        /// laid out.
        /// </summary>
        private void ScrollToCurrentJob()
        {
            Utils.RunOnMainThread(async () =>
            {
                var viewToScrollTo = _jobComponents.Find((QualityOrderWorkflowJobComponent view) =>
                {
                    return view.IsCurrent;
                });

                if (viewToScrollTo == null)
                {
                    viewToScrollTo = _jobComponents.LastOrDefault();
                }

                if (viewToScrollTo == null)
                {
                    return;
                }

                await Task.Delay(1);

                await _scrollView.ScrollToAsync(viewToScrollTo, ScrollToPosition.Start, false);
            });
        }

        /// <summary>
        /// Opens the note viewer when any of the five note fields differs from "". Because the
        /// comparison is not null-safe, a null field also counts as having notes.
        /// </summary>
        public async void ShowNotesIfNeeded()
        {
            if (QualityOrder.workOrderNotes2 != "" || QualityOrder.workOrderNotes != "" || QualityOrder.lineItemNotes != "" || QualityOrder.inventoryPartNotes != "" || QualityOrder.internalInventoryPartNotes != "")
            {
                firstShowing = false;
                await App.ShowModal<ModalFormResult>(new NoteViewerModal()
                {
                    QualityOrder = QualityOrder
                });
            }
        }

        /// <summary>
        /// Sets only the title, for example "Inspection Workflow" for a workflow named Inspection.
        /// The content comes from Draw.
        /// </summary>
        public override async Task Show()
        {
            Title = $"{QualityOrderWorkflow.qualityWorkflowName} Workflow";
        }
        #endregion Methods
    }
}
