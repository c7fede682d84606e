/*
 * Lets the user pick one alternate part for a quality order, with a reason category and free-text
 * reason, in a modal form. The caller sets AlternateParts and QualityOrder before Show, which
 * titles the form with the order number and wraps each part as a list item. List selection marks
 * exactly one wrapper Selected, and the reason label opens the app's reason picker. Use Part
 * returns the selected part's ID with the reason and category, or shows an alert and stays open
 * when no part is selected. Cancel returns IsCancelled true.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Forms;
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Modals
{
    /// <summary>
    /// Filled by Use Part with the part's _id, the typed reason (an empty string if none) and the
    /// last picked category.
    /// </summary>
    public class SelectAlternatePartModalResult : ModalFormResult
    {
        public string AlternatePartID;
        public string Reason;
        public QualityAlternatePartReason AlternatePartReason;
    }

    // An alternate part as a list item; QualityOrderSelectionFormViewCell binds its IsSelected to Selected.
    public class AlternatePartWrapper : INotifyPropertyChanged
    {
        public AlternatePart alternatePart;
        bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting the same value again raises no PropertyChanged, so re-marking every row on a
        /// selection change notifies only the rows that flip.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value) return;
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }
    }

    public class SelectAlternatePartModal : ModalForm<SelectAlternatePartModalResult>, Interfaces.IStyleable
    {
        /// <summary>
        /// Label text shown until a reason category is picked.
        /// </summary>
        const string NoReasonText = "Tap to select a reason";

        public List<AlternatePart> AlternateParts;
        public QualityOrder QualityOrder;

        /// <summary>
        /// This must stay the very list given to ItemsSource, because selection marking and Use
        /// Part both search it.
        /// </summary>
        List<AlternatePartWrapper> _alternatePartWrappers = new List<AlternatePartWrapper>();
        /// <summary>
        /// Stays at its default until a category is picked; Use Part returns it as it is.
        /// </summary>
        QualityAlternatePartReason _alternatePartReason;
        CollectionView _collectionView;
        Components.BoxedLabel _reasonBoxedLabel;
        Components.AutoHeightEditor _reasonAutoHeightEditor;

        public SelectAlternatePartModal()
        {
            // form layout
            Title = "Select Alternate Part";

            var actionBar = new Components.HorizontalTwoLabelActionBar()
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
                RightTapped = HandleActionBarRightTapped,
            };

            actionBar.UpdateLabels("Cancel", "Use Part");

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
                                (_collectionView = new CollectionView
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    SelectionMode = SelectionMode.Single,
                                    ItemTemplate = new DataTemplate(() => new QualityOrderSelectionFormViewCell())
                                }),

                                new Components.BoxedLabel { Label = { Text = "Reason Category" } },
                                (_reasonBoxedLabel = new Components.BoxedLabel { Label = { Text = NoReasonText } }),

                                new Components.BoxedLabel { Label = { Text = "Reason" } },
                                (_reasonAutoHeightEditor = new Components.AutoHeightEditor()),
                            }
                        },

                        ActionBar,
                        }
            };

            _collectionView.SelectionChanged += HandleCollectionViewSelectionChanged;
            _reasonBoxedLabel.GestureRecognizers.OnTap(HandleReasonBoxedLabelTapped);

            // content
            Content = content;

            // styles
            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        void HandleCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are wrappers, so an empty selection gives null, which clears every wrapper.
            // For example, moving from row A to row B sets A false and B true, and only those two
            // notify.
            var selectedWrapper = e.CurrentSelection.FirstOrDefault() as AlternatePartWrapper;

            foreach (var wrapper in _alternatePartWrappers)
            {
                wrapper.Selected = wrapper == selectedWrapper;
            }
        }

        async void HandleReasonBoxedLabelTapped()
        {
            var alternatePartReason = await App.SelectAlternatePartReason();

            // A picker result with a null ID keeps the earlier category and label.
            if (alternatePartReason._id.isIDNull()) return;

            _alternatePartReason = alternatePartReason;
            _reasonBoxedLabel.Label.Text = alternatePartReason.name;
        }

        void HandleActionBarLeftTapped(object sender, EventArgs e)
        {
            Done(new SelectAlternatePartModalResult()
            {
                IsCancelled = true,
            });
        }

        async void HandleActionBarRightTapped(object sender, EventArgs e)
        {
            // This is the first Selected wrapper; the selection handler leaves at most one.
            var selectedWrapper = _alternatePartWrappers.Find(i => i.Selected);

            if (selectedWrapper == null)
            {
                // The form stays open so the user can still pick a part.
                await App.DisplayAlert("Error", "Please select an alternate part.", "OK");
                return;
            }

            Done(new SelectAlternatePartModalResult()
            {
                IsCancelled = false,
                AlternatePartID = selectedWrapper.alternatePart._id,
                Reason = _reasonAutoHeightEditor.Text ?? "",
                AlternatePartReason = _alternatePartReason,
            });
        }

        public void RefreshStyles(Styles.Theme theme)
        {
            this.BackgroundColor = theme.BackgroundColor;
        }

        public override async Task Show()
        {
            // With order number 1042, the title becomes "Alternate Parts for #1042", replacing the
            // constructor's title.
            Title = "Alternate Parts for #" + QualityOrder.number;

            // Each Show makes a fresh, unselected wrapper per part, so no earlier choice carries
            // over.
            _alternatePartWrappers = AlternateParts.Select(i => new AlternatePartWrapper { alternatePart = i }).ToList();
            _collectionView.ItemsSource = _alternatePartWrappers;
        }
    }
}
