/*
 * Lets the user review a suggested commission and enter a requested commission and notes for a
 * QualityOrderWorkflowJob. The caller assigns QualityOrderWorkflowJob and then calls Show, which
 * fills the three fields from that job. Continue parses the entry through GetAmount, writes the
 * amount and the notes back onto the same job object, and closes with IsCancelled false. Cancel
 * closes with IsCancelled true and leaves the job untouched, so callers should read the job only
 * after a non-cancelled result.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using LansaVo.Forms;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Modals
{
    public class CommissionModal : ModalForm<ModalFormResult>, Interfaces.IStyleable
    {
        /// <summary>
        /// Must be assigned before Show or Continue, since both dereference it. Continue changes
        /// this object in place; the result carries no values of its own.
        /// </summary>
        public QualityOrderWorkflowJob QualityOrderWorkflowJob;
        Components.AutoHeightEditor _notesAutoHeightEditor;
        Components.BoxedLabel _suggestedCommissionBoxedLabel;
        Components.ExtendedEntry _requestedCommissionExtendedEntry;

        public CommissionModal()
        {
            // form layout
            Title = "Commission";

            var actionBar = new Components.HorizontalTwoLabelActionBar()
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
                RightTapped = HandleActionBarRightTapped,
            };

            actionBar.UpdateLabels("Cancel","Continue");

            ActionBar = actionBar;

            var content = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 10,
                            Margin = 10,

                            Children =
                            {
                                new Components.BoxedLabel { Label = { Text = "Suggested Commission" } },
                                (_suggestedCommissionBoxedLabel = new Components.BoxedLabel()),

                                new Components.BoxedLabel { Label = { Text = "Requested Commission" } },
                                (_requestedCommissionExtendedEntry = new Components.ExtendedEntry()),

                                new Components.BoxedLabel { Label = { Text = "Notes" } },
                                (_notesAutoHeightEditor = new Components.AutoHeightEditor()),
                            }
                        },

                        ActionBar,
                        }
            };

            // content
            Content = content;

            // styles
            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        /// <summary>
        /// Returns the amount passed through Fixed.Scale. A blank or whitespace-only entry gives 0,
        /// and any other text that fails gives null.
        /// </summary>
        private long? GetAmount()
        {
            string requestedCommissionString = _requestedCommissionExtendedEntry.Text;

            try
            {
                // Any exception from parsing or from Fixed.Scale lands in the catch. For example,
                // "abc" throws and is not blank, so it yields null. An empty entry also throws but
                // yields 0, so clearing the box sets the commission to zero instead of being
                // rejected.
                return Fixed.Scale(double.Parse(requestedCommissionString));
            }
            catch
            {
                if (string.IsNullOrWhiteSpace(requestedCommissionString))
                {
                    return 0;
                }

                return null;
            }
        }

        void HandleActionBarLeftTapped(object sender, EventArgs e)
        {
            Done(new ModalFormResult()
            {
                IsCancelled = true,
            });
        }

        async void HandleActionBarRightTapped(object sender, EventArgs e)
        {
            // A null or negative amount shows an alert and returns without calling Done, so the
            // modal stays open for correction.
            var amount = GetAmount();

            if (amount == null)
            {
                await App.DisplayAlert("Error", "Please enter a valid number.", "OK");
                return;
            }
            else if (amount < 0)
            {
                await App.DisplayAlert("Error", "Amount must be positive.", "OK");
                return;
            }

            // These fields are written only after both checks pass, so an invalid entry never
            // alters the job.
            QualityOrderWorkflowJob.requestedCommission = amount.Value;
            QualityOrderWorkflowJob.commissionNotes = _notesAutoHeightEditor.Text;

            Done(new ModalFormResult()
            {
                IsCancelled = false,
            });
        }

        public void RefreshStyles(Styles.Theme theme)
        {
            this.BackgroundColor = theme.BackgroundColor;
        }

        public override async Task Show()
        {
            // The suggested amount is shown as read-only formatted money. The requested amount is
            // put through Fixed.Unscale for editing, the reverse of the Fixed.Scale step that
            // GetAmount applies on the way back.
            _suggestedCommissionBoxedLabel.Label.Text = Formatters.FormatMoney(LansaVo.Datatier.Locales.GetCurrentLocaleCode(), QualityOrderWorkflowJob.suggestedCommission);
            _requestedCommissionExtendedEntry.Text = Fixed.Unscale(QualityOrderWorkflowJob.requestedCommission).ToString();
            _notesAutoHeightEditor.Text = QualityOrderWorkflowJob.commissionNotes;
        }
    }
}
