/*
 * Shows the texts of the selected choices as one comma-joined line in an entry, and opens a choice
 * dialog when tapped. Every item added to Items is watched for property changes, and each change
 * rewrites the entry text. In single-select mode, selecting one item clears the rest and raises
 * ChoiceSelected. Tapping runs the dialog on the main thread, then raises Cancel or Done depending
 * on whether the dialog returned a list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;

using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

using LansaVo.Dialogs;

namespace LansaVo.Components
{
    public class ChoiceList : ContentView
    {
        #region ChoiceSelectedEventArgs

        public class ChoiceSelectedEventArgs : EventArgs
        {
            public ChoiceListDialogChoice Choice;
        }

        #endregion

        #region Fields

        private string _placeholderText;

        public bool ShowFilter;
        public string TitleText;
        public string CancelText;
        public string DoneText;

        private readonly ExtendedEntry _selectedItemsEntry;

        #endregion

        #region Constructor

        public ChoiceList()
        {
            Items = new ObservableCollection<ChoiceListDialogChoice>();

            Items.CollectionChanged += HandleItemsCollectionChanged;

            var grid = new Grid();

            _selectedItemsEntry = new ExtendedEntry();
            grid.Children.Add(_selectedItemsEntry);

            var stackLayout = new StackLayout();

            // The empty layout is added to the grid after the entry, so it sits over the entry in
            // the same cell and takes the taps that open the dialog.
            stackLayout.GestureRecognizers.OnTap(HandleSelectedItemsEntryTapped);

            grid.Children.Add(stackLayout);

            Content = grid;
        }

        #endregion

        #region Properties

        public EventHandler Cancel;
        public EventHandler Done;
        public EventHandler<ChoiceSelectedEventArgs> ChoiceSelected;
        public ObservableCollection<ChoiceListDialogChoice> Items { get; }

        public ChoiceListDialogChoice SelectedItem
        {
            // Returns the first selected item in collection order, or null when none is selected.
            // In multi-select mode, later selected items are not returned here.
            get { return Items.FirstOrDefault(item => item.Selected); }
        }

        private IEnumerable<ChoiceListDialogChoice> SelectedItems
        {
            get
            {
                var selectedItems = new ObservableCollection<ChoiceListDialogChoice>();

                foreach (var item in Items)
                {
                    if (item.Selected)
                        selectedItems.Add(item);
                }

                return selectedItems;
            }
        }

        public string PlaceholderText
        {
            get { return _placeholderText; }
            set
            {
                _placeholderText = value;
                UpdateSelectedItemsEntry();
            }
        }

        public bool IsEnabled
        {
            get => base.IsEnabled;
            set
            {
                base.IsEnabled = value;
                _selectedItemsEntry.IsEnabled = value;
            }
        }

        #endregion

        #region Public Properties

        public bool IsMultiSelect = true;
        public bool IsSorted = true;

        #endregion

        #region Methods

        /// <summary>
        /// Removed items are unsubscribed before added ones are subscribed, so a replaced item
        /// stops driving the entry text. Every item must implement INotifyPropertyChanged for these
        /// casts to succeed.
        /// </summary>
        void HandleItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                    ((INotifyPropertyChanged)item).PropertyChanged -= HandleChoicePropertyChanged;
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                    ((INotifyPropertyChanged)item).PropertyChanged += HandleChoicePropertyChanged;
            }

            UpdateSelectedItemsEntry();
        }

        /// <summary>
        /// Multi-select only refreshes the text. In single-select, if A is selected and B becomes
        /// selected, clearing A re-enters this handler for A, which finds it unselected and just
        /// refreshes. Back here the text is refreshed again and ChoiceSelected fires once, for B.
        /// </summary>
        void HandleChoicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsMultiSelect)
            {
                UpdateSelectedItemsEntry();
                return;
            }

            var item = sender as ChoiceListDialogChoice;
            if (item == null || !item.Selected)
            {
                UpdateSelectedItemsEntry();
                return;
            }

            foreach (var otherItem in Items)
            {
                if (otherItem != item)
                    otherItem.Selected = false;
            }

            UpdateSelectedItemsEntry();

            ChoiceSelected?.Invoke(this, new ChoiceSelectedEventArgs { Choice = item });
        }

        void HandleSelectedItemsEntryTapped()
        {
            // The dialog is UI work started from a tap, so it is awaited on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowChoices();
            });
        }

        async Task<List<ChoiceListDialogChoice>> ShowChoices()
        {
            // A disabled list opens no dialog and raises neither Cancel nor Done.
            if (!IsEnabled)
                return null;

            // The dialog gets a new list holding the same choice objects, so any change it makes
            // to a choice's Selected flag reaches this control through that choice's
            // property-change event.
            var list = await App.DisplayChoiceListDialog(Items.ToList(), new ChoiceListDialogShowOptions(TitleText, CancelText, DoneText )
            {
                IsMultiSelect = IsMultiSelect,
                IsSorted = IsSorted,
                ShowFilter = ShowFilter
            });

            if (list == null) {
                Cancel?.Invoke(this, new EventArgs());
            }
            else {
                Done?.Invoke(this, new EventArgs());
            }

            return list;
        }

        #region Update Method

        void UpdateSelectedItemsEntry()
        {
            var values = SelectedItems
                .Select(item => item.Text)
                .ToList();

            // With no selection the entry shows the placeholder, or an empty string when no
            // placeholder is set. Selected texts Red and Blue show as "Red, Blue".
            _selectedItemsEntry.Text = (values.Count <= 0 ? _placeholderText ?? "" : String.Join(", ", values));
        }

        #endregion

        #endregion
    }
}
