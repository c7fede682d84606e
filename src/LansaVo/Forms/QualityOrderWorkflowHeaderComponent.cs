/*
 * Builds a header view for one quality order by filling a QualityOrderSelectionFormViewCell from
 * the order and from looked-up entities, then setting that cell as the view's content. The
 * constructor branches on the order's kind. "order" and "partCheck" get the full detail sheet,
 * plus tap handlers that update the drop location, show notes, or open PDF and image viewers
 * addressed by the server address and an id. "specialProject" gets only the two header labels and
 * scrollable notes. Any other kind keeps whatever UpdateForQualityOrder set, and every kind ends
 * with style registration and a refresh.
 */
using LansaVo.Datatier.Maindefs;
using LansaVo.Interfaces;
using LansaVo.Modals;

namespace LansaVo.Forms;

public class QualityOrderWorkflowHeaderComponent : ContentView, IStyleable
{

    public QualityOrderWorkflowHeaderComponent(QualityOrder qualityOrder)
    {
        QualityOrderSelectionFormViewCell formViewCell =
            new QualityOrderSelectionFormViewCell(isViewLabelsStackLayoutVisible: true,
                isHeaderBoxedLabelsStackLayoutHidden: true);
        formViewCell.UpdateForQualityOrder(qualityOrder);

        // Kind is matched as an exact string, so a kind spelled differently falls to the default
        // branch and gets no header text or handlers.
        switch (qualityOrder.kind)
        {
            case "order":
            case "partCheck":
                // Orders and part checks share this branch and differ only in the header prefix
                // and the visibility of the view-labels row.
                bool isOrder = qualityOrder.kind == "order";
                // Order column header
                formViewCell.HeaderLeftBoxedLabel.Label.Text = (isOrder ? "Order #" : "Part Check #") + qualityOrder.number;

                // The PDF flags gate both the tap targets' visibility and whether their handlers
                // are attached further down.
                bool hasCutSheetPDF = !qualityOrder.cutSheetPDF_id.isIDNull();
                bool hasWorkOrderPDF = !qualityOrder.workOrderPDF_id.isIDNull();

                // Job column header
                formViewCell.HeaderRightBoxedLabel.Label.Text = qualityOrder.currentQualityOrderWorkflowJobName;

                // Detail Sheet
                // populate data
                QualityPartStatus? qualityPartStatus = Entities.GetEntitiesSync<QualityPartStatus>()
                    .Find((i) => i._id == qualityOrder.qualityPartStatus_id);
                // Each lookup yields null when no id matches, and the null-conditional reads below
                // turn that into the fallback text.
                RunnerProductReference? productReference =
                    References.GetItem<RunnerProductReference>((i) => i._id == qualityOrder.product_id);
                QualityDropLocation? qualityDropLocation =
                    Entities.GetEntitiesSync<QualityDropLocation>().Find((i) => i._id == qualityOrder.qualityDropLocation_id);

                formViewCell.BarcodeValueLabel.Text = qualityOrder.barcode;
                // "N/A" is the fallback passed when the drop location was not found or has no
                // usable name.
                formViewCell.DropLocationValueLabel.Text = Utils.FirstValidString(qualityDropLocation?.name, "N/A");
                formViewCell.DropLocationValueLabel.TextDecorations = TextDecorations.Underline;
                formViewCell.InterchangeCodeValueLabel.Text = Utils.FirstValidString(qualityOrder.inventoryNumber, "N/A");
                formViewCell.PartGradeValueLabel.Text = Utils.FirstValidString(qualityOrder.partGrade, "N/A");
                
                formViewCell.LocationValueLabel.Text = Utils.FirstValidString(qualityOrder.location, "N/A");
                // Notes fall back to an empty string rather than "N/A".
                formViewCell.NotesValueLabel.Text = Utils.FirstValidString(qualityOrder.notes, "");
                formViewCell.StatusValueLabel.Text = Utils.FirstValidString(qualityPartStatus?.description, "N/A");
                formViewCell.StockNumberValueLabel.Text = Utils.FirstValidString(qualityOrder.partStockNumber, "N/A");
                
                formViewCell.ShipViaValueLabel.Text = Utils.FirstValidString(qualityOrder.siteShipViaName, "N/A");
                formViewCell.TagNumberValueLabel.Text = Utils.FirstValidString(qualityOrder.partTagNumber, "N/A");
                
                // The bracketed quantity is added only above one: quantity 3 contributes "[3]",
                // while quantity 1 contributes an empty string.
                formViewCell.PartDescriptionLabel.Text =
                    " ".SafeStringJoin([
                        qualityOrder.quantity > 1 ? "["+qualityOrder.quantity.ToString()+"]" : "",
                        qualityOrder.partYear,
                        qualityOrder.partModel,
                        productReference?.name ?? ""
                    ]);

                // event handlers
                formViewCell.IsBarcodeVisible = !string.IsNullOrEmpty(qualityOrder.barcode);
                // The view-labels row is shown only for "order", not for "partCheck".
                formViewCell.ViewLabelsStackLayout.IsVisible = isOrder;

                formViewCell.TapToViewCutSheetPDFContentView.IsVisible = hasCutSheetPDF;
                // The quality order PDF is always offered, because it is fetched by the order's
                // own id rather than by a separate PDF id.
                formViewCell.TapToViewQualityOrderPDFContentView.IsVisible = true;
                formViewCell.TapToViewWorkOrderPDFContentView.IsVisible = hasWorkOrderPDF;

                // Each lambda captures this order, so a tap acts on the order the header was built
                // for.
                formViewCell.DropLocationTapped += (sender, e) => HandleTapDropLocation();
                formViewCell.NotesTapped += (sender, e) => HandleTapNotes(qualityOrder);
                formViewCell.ViewQualityOrderPDFTapped += (sender, e) => HandleTapQualityOrder(qualityOrder._id);

                // When a cut sheet exists, exactly one of these two handlers is attached, chosen
                // by cutSheetIsImage. Both use the same /cutsheet/ URL and differ only in the
                // viewer.
                if (hasCutSheetPDF && !qualityOrder.cutSheetIsImage)
                    formViewCell.ViewCutSheetPDFTapped += (sender, e) => HandleTapCutSheet(qualityOrder.cutSheetPDF_id);

                if (hasCutSheetPDF && qualityOrder.cutSheetIsImage)
                    formViewCell.ViewCutSheetPDFTapped += (sender, e) => HandleTapCutSheetImage(qualityOrder.cutSheetPDF_id);

                if (hasWorkOrderPDF)
                    formViewCell.ViewWorkOrderPDFTapped += (sender, e) => HandleTapWorkOrder(qualityOrder.workOrderPDF_id);

                break;
            case "specialProject":
                formViewCell.HeaderLeftBoxedLabel.Label.Text = "Special Project #" + qualityOrder.number;
                formViewCell.HeaderRightBoxedLabel.Label.Text = qualityOrder.currentQualityOrderWorkflowJobName;
                formViewCell.NotesScrollable = true;
                // Only the notes are filled here, so the detail labels keep the values
                // UpdateForQualityOrder gave them.
                formViewCell.Notes = qualityOrder?.notes ?? "";
                break;
            default:
                break;
        }

        HorizontalOptions = LayoutOptions.FillAndExpand;
        VerticalOptions = LayoutOptions.Start;

        Content = formViewCell;

        // Registering before refreshing applies the current theme now and lets later theme changes
        // reach this view.
        Styles.RegisterStylable(this);
        Styles.RefreshStyle(this);
    }

    /// <summary>
    /// These handlers are async void so they fit the event lambdas, and the tapping code does not
    /// wait for the modal to close.
    /// </summary>
    async private void HandleTapDropLocation()
    {
        await App.UpdateDropLocation();
    }

    async private void HandleTapCutSheet(string cutSheetPDFID)
    {
        // The URL is the server address plus a path segment and the id, e.g. id "abc" becomes
        // ServerAddress + "/cutsheet/abc".
        await App.ShowModal<ModalFormResult>(new PdfViewerModal
        {
            RemoteURL = Api.ServerAddress + "/cutsheet/" + cutSheetPDFID
        });
    }

    async private void HandleTapCutSheetImage(string cutSheetPDFID)
    {
        await App.ShowModal<ModalFormResult>(new ImageViewerModal
        {
            RemoteURL = Api.ServerAddress + "/cutsheet/" + cutSheetPDFID
        });
    }

    async private void HandleTapNotes(QualityOrder qualityOrder)
    {
        await App.ShowModal<ModalFormResult>(new NoteViewerModal
        {
            QualityOrder = qualityOrder
        });
    }

    async private void HandleTapQualityOrder(string qualityOrderID)
    {
        await App.ShowModal<ModalFormResult>(new PdfViewerModal
        {
            RemoteURL = Api.ServerAddress + "/qualityorder/" + qualityOrderID
        });
    }

    async private void HandleTapWorkOrder(string workOrderPdfID)
    {
        await App.ShowModal<ModalFormResult>(new PdfViewerModal
        {
            RemoteURL = Api.ServerAddress + "/workorder/" + workOrderPdfID
        });
    }


    /// <summary>
    /// Required by IStyleable, but this view applies no theme-specific styling itself.
    /// </summary>
    public void RefreshStyles(Styles.Theme theme)
    {
    }
}
