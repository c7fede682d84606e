/*
 * Lists the text notes of either a quality order or an alternate part as a column of labels.
 * Callers set QualityOrder or AlternatePart before calling Show. Show uses the alternate-part view
 * only when QualityOrder is null and AlternatePart is set; otherwise it reads QualityOrder. Each
 * non-empty note is appended to BodyStack, most of them under a bold heading, and Show finishes by
 * reapplying styles so the new labels take the theme text color. Close reports the form as
 * cancelled.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using LansaVo.Forms;
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Modals
{
    public class NoteViewerModal : ModalForm<ModalFormResult>, Interfaces.IStyleable
    {
        public QualityOrder QualityOrder;
        public AlternatePart AlternatePart;
        /// <summary>
        /// Holds the note labels that Show appends. RefreshStyles colors only its direct Label
        /// children.
        /// </summary>
        StackLayout BodyStack;

        public NoteViewerModal()
        {
            // form layout
            Title = "Viewing Order Notes";

            var actionBar = new Components.HorizontalTwoLabelActionBar()
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
            };

            actionBar.UpdateLabels("Close", "");

            ActionBar = actionBar;

            BodyStack = new StackLayout
            {
                Padding = 10,
                Spacing = 7,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The action bar is the first child, so it sits above the notes rather than below
            // them.
            var content = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = {
                        ActionBar,
                            BodyStack,
                        }
            };

            // content
            Content = content;

            // styles
            Styles.RegisterStylable(this);
            // This first refresh runs while BodyStack is still empty, so it only sets the
            // background. Label colors come from the refresh at the end of Show.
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
            // Only direct children are checked, and only Labels are recolored; anything else added
            // to BodyStack keeps its own color.
            foreach (var child in BodyStack.Children)
            {
                if (child is Label label)
                {
                    label.TextColor = theme.TextColor;
                }
            }

            this.BackgroundColor = theme.BackgroundColor;
        }

        public async override Task Show()
        {
            // Both fields are checked so a caller can pass an alternate part on its own. When
            // QualityOrder is set, it wins even if AlternatePart is also set.
            if (QualityOrder == null && AlternatePart != null)
            {
                Title = "Viewing Notes for Alternate Part";

                Microsoft.Maui.Controls.Label label;
                // A note equal to the empty string is skipped. Otherwise a bold heading label and
                // then a plain body label are added, in that order.
                if (AlternatePart.inventoryPartNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Part Notes",
                    };

                    BodyStack.Children.Add(label);

                    // The body uses the same Styles.ContentFontSize value as the heading, so the
                    // two differ only by bold weight.
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = AlternatePart.inventoryPartNotes,
                    };

                    BodyStack.Children.Add(label);
                }
                // This check comes after the part-notes check, so internal notes appear below the
                // part notes on screen.
                if (AlternatePart.internalInventoryPartNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Internal Part Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = AlternatePart.internalInventoryPartNotes,
                    };

                    BodyStack.Children.Add(label);
                }
            }
            else
            {
                // The order number goes into the title, so the headings below do not repeat it.
                Title = "Viewing Notes for Order #" + QualityOrder.number;

                Microsoft.Maui.Controls.Label label;
                // The order's own notes come first and have no heading, unlike each later section.
                if (QualityOrder.notes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.notes,
                    };

                    BodyStack.Children.Add(label);
                }
                // The remaining sections follow the same heading-then-body pattern, in this order:
                // work order notes, other work order notes, line item notes, part notes and
                // internal part notes. Each appears only if it is non-empty.
                if (QualityOrder.workOrderNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Work Order Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.workOrderNotes,
                    };

                    BodyStack.Children.Add(label);
                }
                if (QualityOrder.workOrderNotes2 != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Other Work Order Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.workOrderNotes2,
                    };

                    BodyStack.Children.Add(label);
                }
                if (QualityOrder.lineItemNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Line Item Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.lineItemNotes,
                    };

                    BodyStack.Children.Add(label);
                }
                if (QualityOrder.inventoryPartNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Part Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.inventoryPartNotes,
                    };

                    BodyStack.Children.Add(label);
                }
                if (QualityOrder.internalInventoryPartNotes != "")
                {
                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = "Internal Part Notes",
                    };

                    BodyStack.Children.Add(label);

                    label = new Microsoft.Maui.Controls.Label
                    {
                        FontSize = Styles.ContentFontSize(typeof(Microsoft.Maui.Controls.Label)),
                        Text = QualityOrder.internalInventoryPartNotes,
                    };

                    BodyStack.Children.Add(label);
                }
            }
            // Needed because these labels were created after the constructor's refresh. Without it
            // they would keep the default text color instead of theme.TextColor.
            Styles.RefreshStyles(this);
        }
    }
}
