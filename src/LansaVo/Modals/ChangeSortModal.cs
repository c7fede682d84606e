/*
 * Lets the user reorder a list of quality-order sort comparers by drag and drop and, on Save,
 * hands the new order to a Sorter. The constructor copies the comparers into an
 * ObservableCollection bound to a CollectionView, so the Remove and Insert done in
 * DropGestureRecognizer_Drop redraw the list immediately. Each Cell forwards its drag and drop
 * gestures to the modal and passes itself as sender, so the modal can read the comparer from the
 * cell's BindingContext. Cancel closes without touching the Sorter, because only the working copy
 * was changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using LansaVo.Components;
using LansaVo.Datatier;
using LansaVo.Forms;
using LansaVo.Interfaces;
using LansaVo.IconFonts.Meta;
using static LansaVo.Forms.QualityOrderSelectionForm;
using LansaVo.Datatier.Maindefs;


namespace LansaVo.Modals
{
    public class ChangeSortModal : ModalForm<ModalFormResult>, IStyleable
    {
        readonly CollectionView _collectionView;
        ObservableCollection<IComparer<QualityOrder>>? _qualityOrderSorts;

        Sorter _sorter;

        public ChangeSortModal(List<IComparer<QualityOrder>> qualityOrderSorts, List<QualityOrder> qualityOrders, Sorter sorter)
        {
            // A copy, so reordering before Save leaves both the caller's list and the sorter
            // unchanged.
            this._qualityOrderSorts = new ObservableCollection<IComparer<QualityOrder>>(qualityOrderSorts);
            _sorter = sorter;

            Title = "Change Sort";

            HorizontalTwoLabelActionBar actionBar = new HorizontalTwoLabelActionBar
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
                RightTapped = HandleActionBarRightTapped
            };
            actionBar.UpdateLabels("Cancel", "Save");
            ActionBar = actionBar;

            // Each row's Cell receives the modal so its gesture handlers can call back into it.
            _collectionView = new CollectionView()
            {
                Margin = 10,
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() => new Cell(this))
            };

            Grid grid = new Grid
            {
                Children =
                {
                    _collectionView,
                    ActionBar
                },
                RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star, GridLength.Auto)
            };
            Content = grid;

            this._collectionView.ItemsSource = this._qualityOrderSorts;

            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        async void HandleActionBarLeftTapped(object sender, EventArgs e)
        {
            Done(new ModalFormResult { IsCancelled = true });
        }

        async void HandleActionBarRightTapped(object sender, EventArgs e)
        {
            // Replaces sorter.sortList with a new list in the order shown, top row first.
            _sorter.sortList = _qualityOrderSorts.ToList();
            Done(new ModalFormResult { IsCancelled = false });
        }

        /// <summary>
        /// Empty override, so the modal adds nothing of its own when hidden or shown.
        /// </summary>
        public override async Task Hide()
        {

        }

        public override async Task Show()
        {

        }

        public void DragGestureRecognizer_DragStarting(object sender, DragStartingEventArgs e)
        {
            Cell? cellDragged = sender as Cell;
            if (cellDragged != null)
            {
                // The dragged Cell itself goes into the drag data under "DRAG", where the drop
                // handler reads it back.
                e.Data.Properties["DRAG"] = cellDragged;
            }
        }

        public void DropGestureRecognizer_Drop(object sender, DropEventArgs e)
        {
            Cell? cellDroppedOn = sender as Cell;
            if (cellDroppedOn != null)
            {
                //What are we dragging?
                Cell? cellDragged = e.Data.Properties["DRAG"] as Cell;
                if (cellDragged != null)
                {
                    //Get the object we're dragging
                    IComparer<QualityOrder>? dragged = cellDragged.BindingContext as IComparer<QualityOrder>;

                    if (dragged != null)
                    {
                        //Get the object where the dragged object was dropped
                        IComparer<QualityOrder>? droppedOn = cellDroppedOn.BindingContext as IComparer<QualityOrder>;

                        if (droppedOn != null)
                        {
                            // Dropping an item on itself leaves the list unchanged.
                            if (dragged == droppedOn)
                            {
                                Console.WriteLine("Drag source and drop destination are the same, so quitting");
                                return;
                            }

                            // The index before removal is kept so the position rule below can tell
                            // whether the dragged item was first.
                            int indexOfDragged = _qualityOrderSorts.IndexOf(dragged);

                            //Remove the dragged object from the list
                            _qualityOrderSorts.Remove(dragged);

                            Console.WriteLine($"We removed {dragged} from the list");

                            //Figure out what the index of the object that was dropped on is (now that the dragged object has been removed from the list)
                            int indexOfDestination = _qualityOrderSorts.IndexOf(droppedOn);
                            // Worked examples for [A,B,C,D]. Dragging A onto C removes A, finds C
                            // at 1 and inserts at 2, giving [B,C,A,D]. Dragging A onto B finds B
                            // at 0, but A was first, so it inserts at 1, giving [B,A,C,D].
                            // Dragging C onto A finds A at 0 with C not first, so it stays 0,
                            // giving [C,A,B,D]. A drop on the first row places the item before
                            // that row; a drop on any other row places it after that row.
                            if (indexOfDestination > 0 || indexOfDragged == 0) //if it was first before the removal too, leave it. Else increment
                            {
                                indexOfDestination++; //We want the drag source to go after the drag destination (so we add one to the index)
                            }

                            Console.WriteLine($"We're adding {dragged} back to the list at index {indexOfDestination}");
                            //Re-insert the dragged object into the list at that new index
                            _qualityOrderSorts.Insert(indexOfDestination, dragged);

                        }
                    }
                }
            }

            // Set even when the drop was ignored, so no further drop handling follows.
            e.Handled = true;
        }

        public void DragGestureRecognizer_DropCompleted(object sender, DropCompletedEventArgs e)
        {
            Console.WriteLine("Drop complete");
        }

        /// <summary>
        /// One row: the sort's title on the left, a drag-handle glyph on the right, and a separator
        /// line.
        /// </summary>
        class Cell : ContentView, IStyleable
        {
            Label _titleLabel;
            Label _dragHandle;
            Grid _rowGrid;


            public Cell(ChangeSortModal parent)
            {
                _titleLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(10, 0, 0, 0)
                };
                _dragHandle = new Label
                {
                    FontSize = 16,
                    Text = "\uF0C9",
                    FontFamily = FontAwesome.FontFamily,
                    Padding = new Thickness(10, 20, 20, 10)
                };


                Grid grid = new Grid
                {
                    HeightRequest = 55,
                    Children =
                    {
                        (_rowGrid = new Grid
                        {
                            ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star, GridLength.Auto),
                        }),
                        new Separator
                        {
                            BackgroundColor = Colors.DarkGray,
                            IsVertical = false
                        }
                    },
                    RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star, GridLength.Auto)
                };
                Content = grid;
                ViewUtils.GridAddRow(_rowGrid, 0,
                    _titleLabel,
                    _dragHandle
                );

                DragGestureRecognizer dragGestureRecognizer = new DragGestureRecognizer();
                // The Cell, not the recognizer, is passed as sender, because the modal casts
                // sender to Cell to reach its BindingContext.
                dragGestureRecognizer.DragStarting += (s, e) =>
                {
                    parent.DragGestureRecognizer_DragStarting(this, e);
                };
                dragGestureRecognizer.DropCompleted += (s, e) =>
                {
                    // Here the recognizer is passed through unchanged, since the modal's handler
                    // only logs.
                    parent.DragGestureRecognizer_DropCompleted(s, e);
                };
                this.GestureRecognizers.Add(dragGestureRecognizer);

                DropGestureRecognizer dropGestureRecognizer = new DropGestureRecognizer();
                dropGestureRecognizer.Drop += (s, e) =>
                {
                    parent.DropGestureRecognizer_Drop(this, e);
                };
                this.GestureRecognizers.Add(dropGestureRecognizer);

                Styles.RegisterStylable(this);
                Styles.RefreshStyles(this);


            }

            /// <summary>
            /// Runs whenever the CollectionView binds or recycles the cell for a comparer. A
            /// comparer that does not implement ITitled leaves whatever title the cell last showed.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                ITitled? titledSort = BindingContext as ITitled;
                if (titledSort != null)
                {
                    this._titleLabel.Text = titledSort.Title;
                }
            }

            /// <summary>
            /// Called by Styles with a theme; sets only the text and background colours.
            /// </summary>
            public void RefreshStyles(Styles.Theme theme)
            {
                _titleLabel.TextColor = theme.TextColor;
                BackgroundColor = theme.BackgroundColor;
            }
           
        }
        /// <summary>
        /// The modal applies no theme colours of its own; each Cell styles itself.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {

        }
    }
}
