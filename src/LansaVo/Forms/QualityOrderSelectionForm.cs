/*
 * Shows a pull-to-refresh list of quality orders that the user can filter by order number and pick
 * from. Each nested comparer ranks orders by one field, and Sorter chains them in a fixed order so
 * that each later key only breaks ties left by the earlier ones. For the date and number keys,
 * Sorter first computes a long value per order and hands those dictionaries to the matching
 * comparers. The form does not load orders itself: the refresh gesture and the no-orders panel
 * raise UpdateQualityOrders, Show sorts whatever QualityOrders holds and rebinds the view, and
 * tapping a row raises QualityOrderSelected.
 */
using System.Collections;
using LansaVo.Components;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using LansaVo.Interfaces;
using LansaVo.Modals;

namespace LansaVo.Forms;

public partial class QualityOrderSelectionForm : Form, IStyleable, ISorterDelegate
{
    public interface ITitled
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// Passing the operands in reverse order puts orders with the larger isPriority value first.
    /// </summary>
    public class SortByPriorityDescending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Priority";

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return b.isPriority.CompareTo(a.isPriority);
        }
    }

    public class SortByLocationAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Location";

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return a.location.CompareTo(b.location);
        }
    }

    public class SortByCreatedDateAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Created Date";
        /// <summary>
        /// Filled only by Sorter.Sort, so Compare works only for orders passed to the latest Sort
        /// call; any other order is a missing key.
        /// </summary>
        public Dictionary<QualityOrder, long> createdDateMap { get; set; }

        public int Compare(QualityOrder a, QualityOrder b)
        {
            // Compares precomputed timestamps rather than the raw date and time strings, so the
            // order is chronological and not textual.
            return createdDateMap[a].CompareTo(createdDateMap[b]);
        }
    }

    public class SortByProcessByMapAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Process";
        /// <summary>
        /// Holds the same kind of per-call timestamps as createdDateMap, built from the process-by
        /// date and time.
        /// </summary>
        public Dictionary<QualityOrder, long> processByMap { get; set; }

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return processByMap[a].CompareTo(processByMap[b]);
        }
    }

    public class SortByCustomerRankingAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Customer Ranking";

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return a.customerRanking.CompareTo(b.customerRanking);
        }
    }

    public class SortByExpectedByMapAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Expected By";
        /// <summary>
        /// Filled by Sorter.Sort from the expected date and time, with the same lifetime limits as
        /// the other map-backed comparers.
        /// </summary>
        public Dictionary<QualityOrder, long> expectedByMap { get; set; }

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return expectedByMap[a].CompareTo(expectedByMap[b]);
        }
    }

    public class SortByNumberMapAscending : IComparer<QualityOrder>, ITitled
    {
        public string Title { get; set; } = "By Number";
        /// <summary>
        /// Holds each order's number parsed as an integer, so "9" sorts before "10", which a string
        /// comparison would reverse.
        /// </summary>
        public Dictionary<QualityOrder, long> numberMap { get; set; }

        public int Compare(QualityOrder a, QualityOrder b)
        {
            return numberMap[a].CompareTo(numberMap[b]);
        }
    }

    public class Sorter
    {
        /// <summary>
        /// Order matters: index 0 is the primary key and each later comparer is consulted only on a
        /// tie.
        /// </summary>
        private List<IComparer<QualityOrder>> _sortList;

        private SortByProcessByMapAscending _sortByProcessByMapAscending;
        private SortByExpectedByMapAscending _sortByExpectedByMapAscending;
        private SortByCreatedDateAscending _sortByCreatedDateAscending;
        private SortByNumberMapAscending _sortByNumberMapAscending;

        public List<IComparer<QualityOrder>> sortList
        {
            get => _sortList;
            // The delegate is told before the field changes, so during the callback the getter
            // still returns the old list.
            set
            {
                sortDelegate?.sorterDidChangeSorts(value);
                _sortList = value;
            }
        }

        public ISorterDelegate sortDelegate { get; set; }

        /// <summary>
        /// The map-backed comparers are kept in fields so Sort can refresh their dictionaries,
        /// while the others need no per-call data.
        /// </summary>
        public Sorter()
        {
            _sortByProcessByMapAscending = new SortByProcessByMapAscending();
            _sortByExpectedByMapAscending = new SortByExpectedByMapAscending();
            _sortByCreatedDateAscending = new SortByCreatedDateAscending();
            _sortByNumberMapAscending = new SortByNumberMapAscending();

            // sortDelegate is still null here, so this first assignment notifies no one.
            sortList = [
                new SortByPriorityDescending(),
                new SortByLocationAscending(),
                _sortByExpectedByMapAscending,
                _sortByCreatedDateAscending,
                new SortByCustomerRankingAscending(),
                _sortByNumberMapAscending,
                _sortByProcessByMapAscending,
            ];
        }

        /// <summary>
        /// Sorts the given list in place and returns that same instance.
        /// </summary>
        public List<QualityOrder> Sort(List<QualityOrder> qualityOrders)
        {
            // All timestamps use the current site user's timezone, so every order is converted on
            // the same basis.
            var timezone = Datatier.Timezones.GetTimezone(App.CurrentSiteUser.timezoneCode);

            var expectedByMap = new Dictionary<QualityOrder, long>();
            var createdDateMap = new Dictionary<QualityOrder, long>();
            var numberMap = new Dictionary<QualityOrder, long>();
            var processByMap = new Dictionary<QualityOrder, long>();
            // Adding a key that is already in a dictionary makes Add throw, so the list must not
            // hold the same order twice.
            foreach (var qualityOrder in qualityOrders)
            {
                // A number that does not parse leaves the value at 0, so "A12" is keyed as 0 and
                // sorts before "5".
                int.TryParse(qualityOrder.number, out var number);
                numberMap.Add(qualityOrder, number);
                
                expectedByMap.Add(qualityOrder, Utils.GetTimestampFromDateStringAndTimeString(qualityOrder.expectedDate, qualityOrder.expectedTime,
                    timezone));
                createdDateMap.Add(qualityOrder,
                    Utils.GetTimestampFromDateStringAndTimeString(qualityOrder.createdDate, qualityOrder.createdTime, timezone));
                processByMap.Add(qualityOrder,
                    Utils.GetTimestampFromDateStringAndTimeString(qualityOrder.processByDate, qualityOrder.processByTime, timezone));
            }

            // The maps must be in place before the comparers run, because they read them on every
            // comparison.
            _sortByProcessByMapAscending.processByMap = processByMap;
            _sortByExpectedByMapAscending.expectedByMap = expectedByMap;
            _sortByCreatedDateAscending.createdDateMap = createdDateMap;
            _sortByNumberMapAscending.numberMap = numberMap;

            // List.Sort is not stable, so orders that tie on every key may appear in any relative
            // order.
            qualityOrders.Sort((a, b) =>
            {
                var result = 0;
                // Example: two priority orders at locations "A1" and "B2" tie on the first key,
                // and location then returns a negative value, so "A1" comes first without
                // expected-by being consulted.
                foreach (var sortation in sortList)
                {
                    result = sortation.Compare(a, b);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                return result;
            });
            return qualityOrders;
        }
    }

    public enum VersionCheckState
    {
        None,
        FailedToCheck,
        NeedsUpdate,
        UpdateToDate
    }

    public List<QualityOrder>? QualityOrders;
    public readonly Sorter sorter;

    readonly CollectionView _listView;

    readonly StackLayout _noOrdersStackLayout;
    readonly BoxedLabel _noOrdersBoxedLabel;
    readonly BoxedLabel _noOrdersBoxedTapToRefreshLabel;

    readonly RefreshView _refreshView;
    readonly ExtendedEntry _filterEntry;

    /// <summary>
    /// ShowLoadingOverlay is true from the no-orders tap and false from pull-to-refresh, which has
    /// its own spinner; AndThen lets the handler report when it has finished.
    /// </summary>
    public class UpdateQualityOrdersEventArgs : EventArgs
    {
        public bool ShowLoadingOverlay;
        public Func<int>? AndThen;
    }

    public class QualityOrderSelectedEventArgs : EventArgs
    {
        public QualityOrder QualityOrder;
    }

    /// <summary>
    /// Raised from the refresh command and from the no-orders panel, and it does not itself change
    /// QualityOrders.
    /// </summary>
    public EventHandler<UpdateQualityOrdersEventArgs> UpdateQualityOrders;
    public EventHandler<QualityOrderSelectedEventArgs> QualityOrderSelected;

    public QualityOrderSelectionForm()
    {
        QualityOrders = [];
        Title = "Select Order";

        // The casts below rely on the child order: no-orders panel at 0, filter entry at 1,
        // refresh view at 2.
        var mainStackLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 10,
                    Children =
                    {
                        new BoxedLabel
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            Label =
                            {
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Text = "No Orders"
                            }
                        },
                        new BoxedLabel
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Label =
                            {
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Text = "Tap to refresh"
                            }
                        }
                    }
                },
                new ExtendedEntry
                {
                    Placeholder = "Filter Quality Orders...",
                    Margin = new Thickness(10, 10, 10, 0),
                },
                new RefreshView
                {
                    Margin = 10,
                    Content = new CollectionView
                    {
                        SelectionMode = SelectionMode.Single,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            return new QualityOrderSelectionFormViewCell(false, false);
                        }),
                    },
                    Command = new Microsoft.Maui.Controls.Command(() =>
                    {
                        // The spinner is turned off only when a handler calls AndThen, so with no
                        // subscriber it stays on.
                        _refreshView.IsRefreshing = true;
                        UpdateQualityOrders?.Invoke(this, new UpdateQualityOrdersEventArgs
                        {
                            ShowLoadingOverlay = false,
                            AndThen = () =>
                            {
                                _refreshView.IsRefreshing = false;
                                return 0;
                            }
                        });
                    }),
                }
            }
        };

        _noOrdersStackLayout = (StackLayout)mainStackLayout.Children[0];
        _noOrdersBoxedLabel = (BoxedLabel)_noOrdersStackLayout.Children[0];
        _noOrdersBoxedTapToRefreshLabel = (BoxedLabel)_noOrdersStackLayout.Children[1];

        _refreshView = (RefreshView)mainStackLayout.Children[2];
        // The lambdas above read _refreshView when they run, not when they are created, so
        // assigning it here is early enough.
        _listView = ((_refreshView.Content as CollectionView)!);
        _filterEntry = (ExtendedEntry)mainStackLayout.Children[1];
        
        // Clearing ItemsSource before setting the new filtered list rebinds the view on every
        // keystroke.
        _filterEntry.TextChanged += (sender, e) =>
        {
            _listView.ItemsSource = null;
            _listView.ItemsSource = FilterList(QualityOrders);
        };

        _listView.SelectionChanged += (sender, e) =>
        {
            // Only the first selected item is used; a cleared selection raises nothing.
            if (e.CurrentSelection.FirstOrDefault() is QualityOrder order)
            {
                QualityOrderSelected?.Invoke(this, new QualityOrderSelectedEventArgs
                {
                    QualityOrder = order
                });
            }
        };
        
        _noOrdersStackLayout.GestureRecognizers.OnTap(() =>
        {
            UpdateQualityOrders?.Invoke(this, new UpdateQualityOrdersEventArgs { ShowLoadingOverlay = true });
        });

        // The form registers itself as the sorter's delegate, but its callback does nothing.
        sorter = new Sorter();
        sorter.sortDelegate = this;

        _noOrdersStackLayout.AbsoluteFill();

        _listView.AbsoluteFill();

        Content = mainStackLayout;

        Styles.RegisterStylable(this);
    }

    /// <summary>
    /// An order is kept when its number contains the lowercased filter text, and orders without a
    /// number are dropped. An empty filter keeps every order with a number, because every string
    /// contains "". The number itself is not lowercased. Example: filter "12" keeps "120" and
    /// "312".
    /// </summary>
    List<QualityOrder> FilterList(List<QualityOrder> list)
    {
        var filterText = _filterEntry.Text?.ToLower() ?? "";
        return list.Where(o =>
        {
            if (o.number != null && o.number.Contains(filterText))
                return true;
            
            return false;
        }).ToList();
    }

    /// <summary>
    /// Opens the note viewer for the order and waits for it to close; its result is not used.
    /// </summary>
    async void HandleTapNotes(QualityOrder qualityOrder)
    {
        var viewNotesModal = new NoteViewerModal
        {
            QualityOrder = qualityOrder
        };

        await App.ShowModal<ModalFormResult>(viewNotesModal);
    }

    /// <summary>
    /// Applies the fonts to the no-orders labels only; the theme argument is not read.
    /// </summary>
    public void RefreshStyles(Styles.Theme theme)
    {
        _noOrdersBoxedLabel.Label.FontAttributes = FontAttributes.Bold;
        _noOrdersBoxedLabel.Label.FontSize = Styles.HeaderFontSize(typeof(Label));
        _noOrdersBoxedTapToRefreshLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
    }

    public void sorterDidChangeSorts(List<IComparer<QualityOrder>> sorts)
    {
    }

    /// <summary>
    /// Sorting runs on every Show, so orders added since the last call are placed by the current
    /// keys and timezone.
    /// </summary>
    public override async Task Show()
    {
        QualityOrders = sorter.Sort(QualityOrders);
        var haveQualityOrders = QualityOrders.Count > 0;
        // With no orders only the no-orders panel is shown; otherwise the filter entry and list
        // are shown and the panel is hidden.
        _noOrdersStackLayout.IsVisible = !haveQualityOrders;
        _filterEntry.IsVisible = haveQualityOrders;
        _listView.IsVisible = haveQualityOrders;
        _listView.ItemsSource = null;
        // The list is filtered by whatever text the filter entry already holds, so a filter typed
        // earlier still applies.
        _listView.ItemsSource = FilterList(QualityOrders);
    }
}
