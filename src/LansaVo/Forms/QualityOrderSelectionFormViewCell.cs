/*
 * Shows one bound item, either a quality order (kinds "order", "partCheck" or "specialProject") or
 * an alternate part, as a themed card or list row. The constructor builds the whole view tree once
 * and keeps each piece in a field. When the binding context changes, OnBindingContextChanged first
 * calls UpdateForQualityOrder or UpdateForAlternatePart, which hide every detail label and then
 * show only the pairs that mode uses. It then fills their texts from the bound object and from
 * records looked up through Entities and References. RefreshStyles applies theme colours and font
 * sizes, and UpdateBackgroundColor combines selection, green-bar and IsEven state into the body
 * colour.
 */
using LansaVo.Components;
using LansaVo.Datatier.Maindefs;
using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;
using LansaVo.Modals;
using Microsoft.Maui.Controls.Shapes;

namespace LansaVo.Forms
{
    /// <summary>
    /// Implements IStyleable; the constructor registers the cell with Styles and then calls
    /// RefreshStyles itself with the current theme.
    /// </summary>
    public class QualityOrderSelectionFormViewCell : ContentView, IStyleable
    {
        /// <summary>
        /// Kind strip colour, kept so RefreshStyles can re-apply it after a theme change; it stays
        /// null until UpdateForQualityOrder handles a known kind, so the strip has no colour before
        /// that.
        /// </summary>
        private Color _kindContentViewBackgroundColor;
        private Color _headerStackBackgroundColor;
        /// <summary>
        /// True in alternate-part mode and false in quality-order mode; only UpdateBackgroundColor
        /// reads it, to decide whether rows alternate colours.
        /// </summary>
        private bool _showGreenBar;
        /// <summary>
        /// Holds every title/value label plus PartDescriptionLabel. Both Update methods hide all of
        /// these before showing the ones their mode needs, and RefreshStyles sets colour and size
        /// on each. PriorityLabel and the three PDF link labels are not in it, so they are handled
        /// separately.
        /// </summary>
        private Label[] _labels;
        /// <summary>
        /// Vertical stack holding one horizontal row per title/value pair, filled by BuildGrid.
        /// </summary>
        private readonly StackLayout _labelGrid;
        /// <summary>
        /// Single-cell grid in which the fixed and the scrollable notes views overlap;
        /// NotesScrollable decides which one shows.
        /// </summary>
        private readonly Grid _notesGrid;
        private readonly MultilineLabel _notesMultilineLabel;
        private readonly MultilineLabel _scrollableNotesMultilineLabel;
        private readonly ScrollView _notesScrollView;
        private readonly StackLayout _innerStackLayout;
        private readonly StackLayout _outerStackLayout;

        /// <summary>
        /// Thin coloured strip under the header that marks the quality order kind: blue, red or
        /// green.
        /// </summary>
        public readonly ContentView KindContentView;
        public readonly StackLayout HeaderStackLayout;
        public readonly Border Border;
        public readonly StackLayout ViewLabelsStackLayout;
        public readonly BoxedLabel HeaderLeftBoxedLabel, HeaderRightBoxedLabel;
        public readonly Label
            PriorityLabel,
            PartDescriptionLabel,
            InterchangeCodeTitleLabel,
            InterchangeCodeValueLabel,
            PartGradeTitleLabel,
            PartGradeValueLabel,
            TagNumberTitleLabel,
            TagNumberValueLabel,
            StockNumberTitleLabel,
            StockNumberValueLabel,
            ShipViaTitleLabel,
            ShipViaValueLabel,
            StatusTitleLabel,
            StatusValueLabel,
            LocationTitleLabel,
            LocationValueLabel,
            BarcodeTitleLabel,
            BarcodeValueLabel,
            DropLocationTitleLabel,
            DropLocationValueLabel,
            NotesTitleLabel,
            NotesValueLabel,
            InventoryPartNotesTitleLabel,
            InventoryPartNotesValueLabel,
            InternalInventoryPartNotesTitleLabel,
            InternalInventoryPartNotesValueLabel,
            TapToViewCutSheetPDFLabel,
            TapToViewQualityOrderPDFLabel,
            TapToViewWorkOrderPDFLabel;
        public readonly ContentView
            TapToViewCutSheetPDFContentView,
            TapToViewQualityOrderPDFContentView,
            TapToViewWorkOrderPDFContentView;

        public readonly Separator Separator;

        private bool _isEven;

        /// <summary>
        /// These are public delegate fields rather than events, so any holder can assign or replace
        /// them. Each tap lambda invokes them with ?., so an unassigned field makes the tap do
        /// nothing; the sender is always this cell and the args are always null.
        /// </summary>
        public EventHandler DropLocationTapped, NotesTapped, ViewCutSheetPDFTapped, ViewWorkOrderPDFTapped, ViewQualityOrderPDFTapped;

        /// <summary>
        /// Bindable bool that defaults to false and binds TwoWay by default, so a binding made
        /// without a mode also writes the cell's selection back to its source.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create("IsSelected", typeof(bool), typeof(QualityOrderSelectionFormViewCell), false, BindingMode.TwoWay, null, OnIsSelectedPropertyChanged);

        /// <summary>
        /// Repaints the body when the value changes to a bool. By the time this runs the new value
        /// is already stored, so UpdateBackgroundColor reads it through IsSelected.
        /// </summary>
        public static void OnIsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is QualityOrderSelectionFormViewCell viewCell && newValue is bool)
            {
                viewCell.UpdateBackgroundColor();
            }
        }

        /// <summary>
        /// Exposed as bool? although the property holds a bool; the getter converts with as, and
        /// UpdateBackgroundColor compares with == true.
        /// </summary>
        public bool? IsSelected
        {
            get => GetValue(IsSelectedProperty) as bool?;
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Hides the inherited ContentView.Padding. Through this type the value goes to the details
        /// stack, so the header, kind strip and separator get no padding; code holding the cell as
        /// a ContentView still reaches the inherited property.
        /// </summary>
        public Thickness Padding
        {
            get => _innerStackLayout.Padding;

            set => _innerStackLayout.Padding = value;
        }

        /// <summary>
        /// Reads true only when both barcode labels are visible; the setter shows or hides both
        /// together.
        /// </summary>
        public bool IsBarcodeVisible
        {
            get => BarcodeTitleLabel.IsVisible && BarcodeValueLabel.IsVisible;

            set => BarcodeTitleLabel.IsVisible = BarcodeValueLabel.IsVisible = value;
        }

        /// <summary>
        /// Writes the same text into both the fixed and the scrollable notes label, so switching
        /// NotesScrollable never shows stale text. The getter reads the fixed label.
        /// </summary>
        public string Notes
        {
            get => _notesMultilineLabel.Text;

            set => _notesMultilineLabel.Text = _scrollableNotesMultilineLabel.Text = value;
        }

        /// <summary>
        /// Both notes views share one grid cell, so the setter always makes them opposite. True
        /// shows the 142-high scroll view; false shows the six-line label that is cut off at the
        /// tail. The getter reports the scroll view's visibility.
        /// </summary>
        public bool NotesScrollable
        {
            get => _notesScrollView.IsVisible;

            set
            {
                _notesMultilineLabel.IsVisible = !value;
                _notesScrollView.IsVisible = value;
            }
        }

        /// <summary>
        /// Setting this does not repaint. The new value shows up the next time
        /// UpdateBackgroundColor runs, for example on a selection change or a theme refresh, and it
        /// only matters while _showGreenBar is true.
        /// </summary>
        public bool IsEven
        {
            get => _isEven;
            set
            {
                if (_isEven == value)
                {
                    return;
                }

                _isEven = value;
            }
        }

        // the workflow header's form, whose notes open the note viewer; the third parameter keeps its signature apart from the list cell's
        public QualityOrderSelectionFormViewCell(bool isViewLabelsStackLayoutVisible, bool isHeaderBoxedLabelsStackLayoutHidden, bool notesTappable = true)
            : this(true, notesTappable)
        {
            // These run after the chained constructor has built everything. Binding a QualityOrder
            // later calls UpdateForQualityOrder, which shows the header again and hides
            // ViewLabelsStackLayout, overriding both settings.
            ViewLabelsStackLayout.IsVisible = isViewLabelsStackLayoutVisible;
            HeaderStackLayout.IsVisible = !isHeaderBoxedLabelsStackLayoutHidden;
        }

        /// <summary>
        /// Builds the complete tree; the two flags only decide whether tap handlers go on the
        /// drop-location and notes labels. With the defaults neither is tappable; the
        /// three-parameter constructor chains here with dropLocationTappable set to true.
        /// </summary>
        public QualityOrderSelectionFormViewCell(bool dropLocationTappable = false, bool notesTappable = false)
        {
            // Red FontAwesome glyph at the left of the header. In order and part-check mode it
            // shows only when qualityOrder.isPriority is set; special projects and alternate parts
            // hide it.
            PriorityLabel = new Label()
            {
                Padding = new Thickness(4, 4, 4, 4),
                Text = "\uF06A",
                FontFamily = FontAwesome.FontFamily,
                TextColor = Colors.Red,
                FontSize = 20
            };

            // Holds the joined quantity, year, model and product line for orders, or the alternate
            // part's description.
            PartDescriptionLabel = new Label()
            {
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            InterchangeCodeTitleLabel = new Label()
            {
                Text = "Inventory #"
            };

            InterchangeCodeValueLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.Transparent
            };

            PartGradeTitleLabel = new Label()
            {
                Text = "Part Grade",
            };

            PartGradeValueLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.Transparent
            };

            TagNumberTitleLabel = new Label()
            {
                Text = "Tag #",
            };

            TagNumberValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            StockNumberTitleLabel = new Label()
            {
                Text = "Stock #"
            };

            StockNumberValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            StatusTitleLabel = new Label()
            {
                Text = "Status"
            };

            StatusValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            LocationTitleLabel = new Label()
            {
                Text = "Location"
            };

            LocationValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            BarcodeTitleLabel = new Label()
            {
                Text = "Barcode"
            };

            BarcodeValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            ShipViaTitleLabel = new Label()
            {
                Text = "Ship Via"
            };

            ShipViaValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            DropLocationTitleLabel = new Label()
            {
                Text = "Drop"
            };

            DropLocationValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent
            };

            NotesTitleLabel = new Label()
            {
                Text = "Notes"
            };

            // Underlined like the PDF links, and cut off at the tail instead of wrapping when the
            // notes are long.
            NotesValueLabel = new Label()
            {
                BackgroundColor = Colors.Transparent,
                TextDecorations = TextDecorations.Underline,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            InventoryPartNotesTitleLabel = new Label()
            {
                Text = "Part Notes",
                BackgroundColor = Colors.Transparent
            };

            // Part notes wrap over several lines instead of being truncated, as are the internal
            // part notes below.
            InventoryPartNotesValueLabel = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                BackgroundColor = Colors.Transparent
            };

            InternalInventoryPartNotesTitleLabel = new Label()
            {
                Text = "Int. Part Notes",
                BackgroundColor = Colors.Transparent
            };

            InternalInventoryPartNotesValueLabel = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                BackgroundColor = Colors.Transparent
            };

            // The order of this array does not affect layout; BuildGrid alone decides the order of
            // the rows.
            _labels = new Label[]
                {
                BarcodeTitleLabel,
                BarcodeValueLabel,
                InterchangeCodeTitleLabel,
                InterchangeCodeValueLabel,
                PartGradeTitleLabel,
                PartGradeValueLabel,
                LocationTitleLabel,
                LocationValueLabel,
                PartDescriptionLabel,
                ShipViaTitleLabel,
                ShipViaValueLabel,
                StatusTitleLabel,
                StatusValueLabel,
                StockNumberTitleLabel,
                StockNumberValueLabel,
                TagNumberTitleLabel,
                TagNumberValueLabel,
                DropLocationTitleLabel,
                DropLocationValueLabel,
                NotesTitleLabel,
                NotesValueLabel,
                InventoryPartNotesTitleLabel,
                InventoryPartNotesValueLabel,
                InternalInventoryPartNotesTitleLabel,
                InternalInventoryPartNotesValueLabel
                };

            // Each title gets a fixed width of 100, so every value label starts at the same x and
            // the rows read as two aligned columns.
            Label[] titleLabels = new Label[] {
                BarcodeTitleLabel,
                InterchangeCodeTitleLabel,
                PartGradeTitleLabel,
                LocationTitleLabel,
                ShipViaTitleLabel,
                StatusTitleLabel,
                StockNumberTitleLabel,
                TagNumberTitleLabel,
                DropLocationTitleLabel,
                NotesTitleLabel,
                InventoryPartNotesTitleLabel,
                InternalInventoryPartNotesTitleLabel,
            };

            // Only the short value labels are made bold; NotesValueLabel and both part-notes value
            // labels keep normal weight.
            Label[] valueLabels = new Label[] {
                BarcodeValueLabel,
                InterchangeCodeValueLabel,
                PartGradeValueLabel,
                LocationValueLabel,
                ShipViaValueLabel,
                StatusValueLabel,
                StockNumberValueLabel,
                TagNumberValueLabel,
                DropLocationValueLabel
            };

            foreach (Label label in titleLabels)
            {
                label.WidthRequest = 100;
            }

            foreach (Label label in valueLabels)
            {
                label.FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold;
            }

            // One Auto row and one Auto column. Both notes views are added to cell (0, 0) and
            // overlap, and NotesScrollable keeps just one of them visible.
            _notesGrid = new Grid()
            {
                ColumnDefinitions = ViewUtils.ColumnDefinitions(new Microsoft.Maui.GridLength[] { Microsoft.Maui.GridLength.Auto }),
                RowDefinitions = ViewUtils.RowDefinitions(new Microsoft.Maui.GridLength[] { Microsoft.Maui.GridLength.Auto }),
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            // Scrollable variant: fixed height 142 with word wrap, for notes longer than six
            // lines. The inner label is assigned to its readonly field inside the initializer,
            // which C# allows within a constructor.
            _notesScrollView = new ScrollView()
            {
                HeightRequest = 142,
                Content = _scrollableNotesMultilineLabel = new MultilineLabel()
                {
                    Lines = 0,
                    LinesMode = LinesMode.Auto,
                    LineBreakMode = LineBreakMode.WordWrap,
                }
            };
            _notesGrid.Add(_notesScrollView, 0, 0);

            // Fixed variant: six lines, with anything beyond them truncated at the tail.
            _notesMultilineLabel = new MultilineLabel()
            {
                LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
                Lines = 6,
                LinesMode = LinesMode.Fixed
            };
            _notesGrid.Add(_notesMultilineLabel, 0, 0);

            // The cell itself stays transparent; the visible row colour comes from
            // _innerStackLayout through UpdateBackgroundColor.
            BackgroundColor = Colors.Transparent;

            // The Border holds one vertical stack: header row (priority icon, left and right boxed
            // labels), kind strip, details stack (description, label rows, notes grid, PDF link
            // row) and separator. Each piece is captured in its field as it is created, so the
            // Update methods can toggle it later.
            Content = Border = new Border
            {
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _outerStackLayout = new StackLayout()
                {
                    BackgroundColor = Colors.Transparent,
                    Spacing = 0,
                    Children =
                    {
                        (HeaderStackLayout = new StackLayout(){
                            Spacing = 10,
                            Padding = 5,
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                PriorityLabel,
                                (HeaderLeftBoxedLabel = new BoxedLabel()
                                {
                                    Padding = 2,
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    Label = { TextColor = Colors.White, Text = "" }
                                }),
                                (HeaderRightBoxedLabel = new BoxedLabel()
                                {
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    Label = { TextColor = Colors.White, Text = "Order" }
                                }),
                            }

                        }),
                        (KindContentView = new ContentView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            MinimumHeightRequest = 4,
                            HeightRequest = 4
                        }),
                        (_innerStackLayout = new StackLayout()
                        {
                            BackgroundColor = Colors.Transparent,
                            Padding = 10,
                            Spacing = 7,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                PartDescriptionLabel,
                                (_labelGrid = new StackLayout()
                                {
                                    Spacing = 7,
                                    Margin = 0,
                                    BackgroundColor = Colors.Transparent
                                }),
                                _notesGrid,
                                (ViewLabelsStackLayout = new StackLayout()
                                {
                                    BackgroundColor = Colors.Transparent,
                                    Orientation = StackOrientation.Horizontal,
                                    Padding = 0,
                                    Margin = 0,
                                    Children =
                                    {
                                        (TapToViewWorkOrderPDFContentView = new ContentView()
                                        {
                                            BackgroundColor = Colors.Transparent,
                                            IsVisible = false,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Content = TapToViewWorkOrderPDFLabel = new Label()
                                            {
                                                BackgroundColor = Colors.Transparent,
                                                Text = "View work order",
                                                Margin = new Thickness(0, 7, 0, 7),
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                FontAttributes = FontAttributes.Bold,
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                                TextDecorations = TextDecorations.Underline,
                                            }
                                        }),
                                        (TapToViewCutSheetPDFContentView = new ContentView()
                                        {
                                            BackgroundColor = Colors.Transparent,
                                            IsVisible = false,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Content = TapToViewCutSheetPDFLabel = new Label()
                                            {
                                                BackgroundColor = Colors.Transparent,
                                                Text = "View cut sheet",
                                                Margin = new Thickness(0, 7, 0, 7),
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                FontAttributes = FontAttributes.Bold,
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                                TextDecorations = TextDecorations.Underline,
                                            }
                                        }),
                                        (TapToViewQualityOrderPDFContentView = new ContentView()
                                        {
                                            BackgroundColor = Colors.Transparent,
                                            IsVisible = false,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Content = TapToViewQualityOrderPDFLabel = new Label()
                                            {
                                                BackgroundColor = Colors.Transparent,
                                                Text = "View order",
                                                Margin = new Thickness(0, 7, 0, 7),
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                                TextDecorations = TextDecorations.Underline,
                                            }
                                        }),
                                    }
                                }),
                            }
                        }),
                        (Separator = new Separator()
                        {
                            Opacity = 0.1,
                            VerticalOptions = LayoutOptions.End
                        })
                    }
                }
            };

            // Starts with the six-line notes label showing and the scroll view hidden.
            NotesScrollable = false;
            // Adds the label rows once; from then on the Update methods only toggle label
            // visibility and never rebuild the rows.
            BuildGrid();

            // The notes pair and both part-notes pairs all raise the same NotesTapped with this
            // cell as sender, so a handler cannot tell which of them was tapped.
            if (notesTappable)
            {
                NotesTitleLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
                NotesValueLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
                InventoryPartNotesTitleLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
                InventoryPartNotesValueLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
                InternalInventoryPartNotesTitleLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
                InternalInventoryPartNotesValueLabel.GestureRecognizers.OnTap(() => NotesTapped?.Invoke(this, null));
            }

            // The PDF link handlers are attached whatever flags were passed; the drop-location and
            // notes handlers depend on the constructor flags.
            TapToViewCutSheetPDFContentView.GestureRecognizers.OnTap(() => ViewCutSheetPDFTapped?.Invoke(this, null));
            TapToViewWorkOrderPDFContentView.GestureRecognizers.OnTap(() => ViewWorkOrderPDFTapped?.Invoke(this, null));
            TapToViewQualityOrderPDFContentView.GestureRecognizers.OnTap(() => ViewQualityOrderPDFTapped?.Invoke(this, null));

            if (dropLocationTappable)
            {
                DropLocationTitleLabel.GestureRecognizers.OnTap(() => DropLocationTapped?.Invoke(this, null));
                DropLocationValueLabel.GestureRecognizers.OnTap(() => DropLocationTapped?.Invoke(this, null));
            }
            // Registers with Styles, then applies the current theme at once so the cell is styled
            // before anything is bound.
            Styles.RegisterStylable(this);
            RefreshStyles(Styles.CurrentTheme);
        }

        /// <summary>
        /// Chooses the mode from the type of the new BindingContext. Any other type, null included,
        /// leaves the view exactly as it was. In both branches the Update method runs first to
        /// reset visibility and colours, and the texts are filled afterwards.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is QualityOrder qualityOrder)
            {
                // Must come before the text assignments: it hides every label, shows the pairs for
                // this kind and sets IsBarcodeVisible to true, which the order branch below then
                // narrows to whether a barcode exists.
                UpdateForQualityOrder(qualityOrder);
                // Gives order cards a bottom gap of 10; the alternate-part branch leaves Margin as
                // it is.
                Margin = new Thickness(0, 0, 0, 10);
                // Uses the same kind strings as UpdateForQualityOrder. Any other kind keeps the
                // reset done by UpdateForQualityOrder but gets no text.
                switch (qualityOrder.kind)
                {
                    case "order":
                    case "partCheck":
                        // status, product and dropLocation are read through ?., so a missing
                        // record gives the fallback text instead.
                        var status = Entities.GetEntitiesSync<QualityPartStatus>()
                            .Find(i => i._id == qualityOrder.qualityPartStatus_id);
                        var product = References.GetItem<RunnerProductReference>(i => i._id == qualityOrder.product_id);
                        var dropLocation = Entities.GetEntitiesSync<QualityDropLocation>()
                            .Find(i => i._id == qualityOrder.qualityDropLocation_id);
                        // Example: a barcode of "" or null hides both barcode labels, overriding
                        // the true just set by UpdateForQualityOrder.
                        IsBarcodeVisible = !string.IsNullOrEmpty(qualityOrder.barcode);
                        var isOrder = qualityOrder.kind == "order";
                        // No space is added before the number: number 42 gives "Order #42" for an
                        // order and "Part Check #42" for a part check.
                        HeaderLeftBoxedLabel.Label.Text = (isOrder ? "Order #" : "Part Check #") + qualityOrder.number;
                        HeaderRightBoxedLabel.Label.Text = qualityOrder.currentQualityOrderWorkflowJobName;
                        BarcodeValueLabel.Text = qualityOrder.barcode;
                        // Each value passes "N/A" to FirstValidString as the second candidate;
                        // notes pass "" instead, so a row with no notes stays blank.
                        DropLocationValueLabel.Text = Utils.FirstValidString(dropLocation?.name, "N/A");
                        InterchangeCodeValueLabel.Text = Utils.FirstValidString(qualityOrder.inventoryNumber, "N/A");
                        PartGradeValueLabel.Text = Utils.FirstValidString(qualityOrder.partGrade, "N/A");
                        LocationValueLabel.Text = Utils.FirstValidString(qualityOrder.location, "N/A");
                        NotesValueLabel.Text = Utils.FirstValidString(qualityOrder.notes, "");
                        StatusValueLabel.Text = Utils.FirstValidString(status?.description, "N/A");
                        StockNumberValueLabel.Text = Utils.FirstValidString(qualityOrder.partStockNumber, "N/A");
                        ShipViaValueLabel.Text = Utils.FirstValidString(qualityOrder.siteShipViaName, "N/A");
                        TagNumberValueLabel.Text = Utils.FirstValidString(qualityOrder.partTagNumber, "N/A");
                        InventoryPartNotesValueLabel.Text = Utils.FirstValidString(qualityOrder.inventoryPartNotes, "N/A");
                        InternalInventoryPartNotesValueLabel.Text = Utils.FirstValidString(qualityOrder.internalInventoryPartNotes, "N/A");
                        // The quantity prefix appears only above 1: quantity 3 gives "[3]" as the
                        // first part, and quantity 1 gives "". With no matching product record the
                        // product name part is "".
                        PartDescriptionLabel.Text = Utils.SafeStringJoin(
                            " ",
                            qualityOrder.quantity > 1 ? "[" + qualityOrder.quantity.ToString() + "]" : "",
                            qualityOrder.partYear,
                            qualityOrder.partModel,
                            product?.name ?? "");
                        break;
                    // Special projects set only the header texts and the Notes text; the label
                    // rows stay hidden because UpdateForQualityOrder hid _labelGrid.
                    case "specialProject":
                        HeaderLeftBoxedLabel.Label.Text = "Special Project #" + qualityOrder.number;
                        HeaderRightBoxedLabel.Label.Text = qualityOrder.currentQualityOrderWorkflowJobName;
                        Notes = qualityOrder?.notes ?? "";
                        break;
                }
            }
            else if (this.BindingContext is AlternatePartWrapper wrapper)
            {
                // The status is looked up before the reset so its description can be used below; a
                // missing record gives "N/A".
                var status = Entities.GetEntitiesSync<QualityPartStatus>()
                    .Find(i => i._id == wrapper.alternatePart.qualityPartStatus_id);

                UpdateForAlternatePart();

                // Copies the current selection first so the background is right straight away; the
                // binding below then keeps IsSelected and the wrapper's Selected in step.
                IsSelected = wrapper.Selected;
                // Inventory number and part grade are assigned without an "N/A" fallback, unlike
                // the other fields here.
                InterchangeCodeValueLabel.Text = wrapper.alternatePart.inventoryNumber;
                PartGradeValueLabel.Text = wrapper.alternatePart.partGrade;
                LocationValueLabel.Text = Utils.FirstValidString(wrapper.alternatePart.location, "N/A");
                PartDescriptionLabel.Text = wrapper.alternatePart.PartDescription;
                StatusValueLabel.Text = status?.description ?? "N/A";
                StockNumberValueLabel.Text = Utils.FirstValidString(wrapper.alternatePart.stockNumber, "N/A");
                TagNumberValueLabel.Text = Utils.FirstValidString(wrapper.alternatePart.tagNumber, "N/A");
                InventoryPartNotesValueLabel.Text = Utils.FirstValidString(wrapper.alternatePart.inventoryPartNotes, "N/A");
                InternalInventoryPartNotesValueLabel.Text = Utils.FirstValidString(wrapper.alternatePart.internalInventoryPartNotes, "N/A");

                // TwoWay binding on the "Selected" path: a change to IsSelected on the cell is
                // written back to the wrapper, and a change arriving from the source repaints
                // through OnIsSelectedPropertyChanged.
                SetBinding(IsSelectedProperty, "Selected", BindingMode.TwoWay);
            }
        }

        /// <summary>
        /// Rebuilds _labelGrid as one horizontal row per pair, in a fixed order: inventory, tag,
        /// grade, status, location, stock, ship via, drop, barcode, part notes, internal part
        /// notes, notes. Clearing first stops a second call from duplicating rows. A row whose two
        /// labels are hidden still stays in the stack.
        /// </summary>
        private void BuildGrid()
        {
            var views = new List<List<View>>
            {
                new List<View>() { InterchangeCodeTitleLabel, InterchangeCodeValueLabel },
                new List<View>() { TagNumberTitleLabel, TagNumberValueLabel },
                new List<View>() { PartGradeTitleLabel, PartGradeValueLabel },
                new List<View>() { StatusTitleLabel, StatusValueLabel },
                new List<View>() { LocationTitleLabel, LocationValueLabel },
                new List<View>() { StockNumberTitleLabel, StockNumberValueLabel },
                new List<View>() { ShipViaTitleLabel, ShipViaValueLabel },
                new List<View>() { DropLocationTitleLabel, DropLocationValueLabel },
                new List<View>() { BarcodeTitleLabel, BarcodeValueLabel },
                new List<View>() { InventoryPartNotesTitleLabel, InventoryPartNotesValueLabel },
                new List<View>() { InternalInventoryPartNotesTitleLabel, InternalInventoryPartNotesValueLabel },
                new List<View>() { NotesTitleLabel, NotesValueLabel }
            };

            _labelGrid.Children.Clear();

            foreach (var viewPair in views)
            {
                var stackLayout = new StackLayout()
                {
                    BackgroundColor = Colors.Transparent,
                    Orientation = StackOrientation.Horizontal
                };
                stackLayout.Children.Add(viewPair[0]);
                stackLayout.Children.Add(viewPair[1]);
                _labelGrid.Children.Add(stackLayout);
            }
        }

        /// <summary>
        /// The selected colour always wins. Otherwise, with the green bar on, a row with IsEven
        /// false gets theme.Greenbar and a row with IsEven true gets theme.BackgroundColor; with
        /// the green bar off the row always gets theme.BackgroundColor. Example: an unselected
        /// alternate-part row with IsEven false shows Greenbar.
        /// </summary>
        public void UpdateBackgroundColor()
        {
            var theme = Styles.CurrentTheme;
            _innerStackLayout.BackgroundColor = (IsSelected == true ? theme.TableSelectedColor : _showGreenBar ? IsEven ? theme.BackgroundColor : theme.Greenbar : theme.BackgroundColor);
        }

        /// <summary>
        /// List-row mode for alternate parts: a flat alternating row with the description, eight
        /// detail pairs and a separator, and no header, kind strip or notes grid. It leaves
        /// ViewLabelsStackLayout and _labelGrid visibility unchanged.
        /// </summary>
        public void UpdateForAlternatePart()
        {
            foreach (var label in _labels)
            {
                label.IsVisible = false;
            }

            _showGreenBar = true;
            IsBarcodeVisible = false;
            HeaderStackLayout.IsVisible = _notesGrid.IsVisible = false;
            PartDescriptionLabel.IsVisible = Separator.IsVisible = true;
            KindContentView.IsVisible = false;
            // Flat row: no stroke and square corners, unlike the rounded card with a 2-wide stroke
            // used in quality-order mode.
            Border.StrokeThickness = 0;
            Border.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(0, 0, 0, 0) };

            // Shows eight pairs; the barcode, drop, ship via and notes pairs stay hidden.
            // SetAllViewsVisible also clears these labels' backgrounds.
            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                InterchangeCodeTitleLabel,
                InterchangeCodeValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                PartGradeTitleLabel,
                PartGradeValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                TagNumberTitleLabel,
                TagNumberValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                StockNumberTitleLabel,
                StockNumberValueLabel
            );


            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                LocationTitleLabel,
                LocationValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                StatusTitleLabel,
                StatusValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                InventoryPartNotesTitleLabel,
                InventoryPartNotesValueLabel
            );

            QualityOrderSelectionFormViewCell.SetAllViewsVisible(
                InternalInventoryPartNotesTitleLabel,
                InternalInventoryPartNotesValueLabel
            );
        }

        /// <summary>
        /// Card mode for quality orders: a rounded bordered card with the header and kind strip
        /// shown, the separator and PDF link row hidden, and then per-kind label visibility and
        /// colours.
        /// </summary>
        public void UpdateForQualityOrder(QualityOrder qualityOrder)
        {
            foreach (var label in _labels)
            {
                label.IsVisible = false;
            }

            _showGreenBar = false;
            Border.StrokeThickness = 2;
            Border.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(5, 5, 5, 5) };
            HeaderStackLayout.IsVisible = true;
            ViewLabelsStackLayout.IsVisible = false;
            Separator.IsVisible = false;
            KindContentView.IsVisible = true;

            // Only "order", "partCheck" and "specialProject" are handled. For any other kind all
            // labels stay hidden, while _labelGrid, _notesGrid, PriorityLabel and the kind strip
            // colour keep whatever they had before.
            switch (qualityOrder.kind)
            {
                case "order":
                case "partCheck":
                    {
                        var isOrder = qualityOrder.kind == "order";
                        _headerStackBackgroundColor = isOrder ? Colors.Blue : Colors.Red;
                        _labelGrid.IsVisible = true;
                        _notesGrid.IsVisible = false;
                        IsBarcodeVisible = true;
                        // Blue for orders and red for part checks. The colour is also stored so
                        // RefreshStyles can put it back after a theme change.
                        _kindContentViewBackgroundColor = KindContentView.BackgroundColor = isOrder ? Colors.Blue : Colors.Red;
                        PartDescriptionLabel.IsVisible = true;

                        // The part-notes pairs are not shown again here, so they stay hidden for
                        // quality orders even though OnBindingContextChanged fills their text.
                        // Ship via is shown only for orders.
                        ShowAllViews(InterchangeCodeTitleLabel, InterchangeCodeValueLabel);
                        ShowAllViews(PartGradeTitleLabel, PartGradeValueLabel);
                        ShowAllViews(TagNumberTitleLabel, TagNumberValueLabel);
                        ShowAllViews(StockNumberTitleLabel, StockNumberValueLabel);
                        ShowAllViews(LocationTitleLabel, LocationValueLabel);
                        ShowAllViews(StatusTitleLabel, StatusValueLabel);
                        ShowAllViews(BarcodeTitleLabel, BarcodeValueLabel);
                        ShowAllViews(DropLocationTitleLabel, DropLocationValueLabel);
                        ShowAllViews(NotesTitleLabel, NotesValueLabel);
                        if (isOrder)
                        {
                            ShowAllViews(ShipViaTitleLabel, ShipViaValueLabel);
                        }

                        if (qualityOrder.isPriority)
                        {
                            PriorityLabel.IsVisible = true;
                        }
                        else
                        {
                            PriorityLabel.IsVisible = false;
                        }
                        break;
                    }
                // Special projects replace the label rows with the notes grid, use a green strip
                // and never show the priority icon, whatever isPriority holds.
                case "specialProject":
                    {
                        _headerStackBackgroundColor = Colors.Green;
                        _labelGrid.IsVisible = false;
                        _notesGrid.IsVisible = true;
                        IsBarcodeVisible = false;
                        _kindContentViewBackgroundColor = KindContentView.BackgroundColor = Colors.Green;
                        PartDescriptionLabel.IsVisible = false;
                        PriorityLabel.IsVisible = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Restores the kind strip from the cached colour and ends the colour work with
        /// UpdateBackgroundColor, so a theme switch keeps both the kind colour and the selection or
        /// green-bar state. The header background and the border stroke both take
        /// theme.TableHeaderColor.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            Border.Stroke = theme.TableHeaderColor;
            KindContentView.BackgroundColor = _kindContentViewBackgroundColor;
            HeaderLeftBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
            HeaderLeftBoxedLabel.Label.TextColor = theme.TextColor;
            HeaderRightBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
            HeaderRightBoxedLabel.Label.TextColor = theme.TextColor;
            HeaderStackLayout.BackgroundColor = theme.TableHeaderColor;
            Separator.BackgroundColor = theme.TextColor;
            UpdateBackgroundColor();

            // All labels in _labels and both notes views share the content font size.
            // FontAttributes are not touched, so the value labels stay bold. The three PDF link
            // labels use the smaller content size.
            var fontSize = Styles.ContentFontSize(typeof(Label));
            _scrollableNotesMultilineLabel.TextColor = theme.TextColor;
            _scrollableNotesMultilineLabel.FontSize = fontSize;
            _notesMultilineLabel.TextColor = theme.TextColor;
            _notesMultilineLabel.FontSize = fontSize;
            foreach (var label in _labels)
            {
                label.TextColor = theme.TextColor;
                label.FontSize = fontSize;
            }
            TapToViewCutSheetPDFLabel.TextColor = theme.TextColor;
            TapToViewCutSheetPDFLabel.FontSize = Styles.SmallContentFontSize(typeof(Label));
            TapToViewQualityOrderPDFLabel.TextColor = theme.TextColor;
            TapToViewQualityOrderPDFLabel.FontSize = Styles.SmallContentFontSize(typeof(Label));
            TapToViewWorkOrderPDFLabel.TextColor = theme.TextColor;
            TapToViewWorkOrderPDFLabel.FontSize = Styles.SmallContentFontSize(typeof(Label));
            // These two value labels get their background reset to transparent on every refresh.
            InterchangeCodeValueLabel.BackgroundColor = Colors.Transparent;
            InterchangeCodeValueLabel.TextColor = theme.TextColor;
            PartGradeValueLabel.BackgroundColor = Colors.Transparent;
            PartGradeValueLabel.TextColor = theme.TextColor;
        }

        /// <summary>
        /// Like ShowAllViews, but it also sets each view's background to transparent; only
        /// alternate-part mode uses it. All views are made visible first, then their backgrounds
        /// are cleared.
        /// </summary>
        internal static void SetAllViewsVisible(params View[] views)
        {
            foreach (View view in views)
            {
                view.IsVisible = true;
            }

            foreach (View view in views)
            {
                view.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Sets only IsVisible and leaves backgrounds as they are; quality-order mode uses it.
        /// </summary>
        internal static void ShowAllViews(params View[] views)
        {
            foreach (View view in views)
            {
                view.IsVisible = true;
            }
        }
    }
}
