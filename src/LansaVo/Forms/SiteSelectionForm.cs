/*
 * Shows a scrollable list of site users inside a rounded frame and raises SiteSelected when the
 * user picks one. Show loads the items from App and sizes the list at 50 units per row, which
 * matches the row height that the cell template sets. Right after the event fires, the selection
 * is cleared so that the same site can be picked again. Colors come from the theme through
 * RefreshStyles, after the form registers itself with Styles.
 */
using LansaVo.Components;
using LansaVo.Datatier.Maindefs;
using LansaVo.Interfaces;
using Form = LansaVo.Forms.Form;

namespace LansaVo.Forms;

public class SiteSelectionForm : Form, IStyleable
{
    /// <summary>
    /// Holds the list most recently loaded by Show, which is also the list's ItemsSource.
    /// </summary>
    private List<SiteUser> _siteUsers = new();
    private readonly Frame _siteFrame;
    private readonly CollectionView _listView;

    public SiteSelectionForm()
    {
        Title = "Select Site";

        Content = new ScrollView
        {
            Content = new StackLayout
            {
                Spacing = 0,
                Margin = 10,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    (_siteFrame = new Frame
                    {
                        BackgroundColor = Colors.Transparent,
                        CornerRadius = 10,
                        Margin = 0,
                        Padding = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        IsClippedToBounds = true,
                        HasShadow = false,
                        Content = _listView = new CollectionView
                        {
                            BackgroundColor = Colors.Transparent,
                            SelectionMode = SelectionMode.Single,
                            ItemTemplate = new DataTemplate(() => new SiteSelectionFormViewCellContent())
                        }
                    })
                }
            }
        }.FillAndExpand();

        _listView.SelectionChanged += (sender, e) =>
        {
            // Setting SelectedItem to null below raises this handler again with an empty
            // selection, and this count check ignores that pass.
            if (e.CurrentSelection.Count > 0)
            {
                if (e.CurrentSelection[0] is SiteUser siteUser)
                {
                    SiteSelected?.Invoke(this, new SiteSelectedEventArgs { SiteUser = siteUser });
                    _listView.SelectedItem = null;
                }
            }
        };

        Styles.RegisterStylable(this);
    }

    private void HandleItemTapped(SiteUser siteUser)
    {
    }

    public void RefreshStyles(Styles.Theme theme)
    {
        _siteFrame.BackgroundColor = theme.PrimaryColor;
        // The border uses the theme's text color at 10% alpha, so the outline stays faint but
        // visible against any theme's primary background.
        _siteFrame.BorderColor = new Color(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.1f);
    }

    public class SiteSelectedEventArgs() : EventArgs
    {
        public SiteUser SiteUser;
    }

    public event EventHandler<SiteSelectedEventArgs> SiteSelected;

    public override async Task Show()
    {
        var items = App.GetSiteUsersWithJobKinds();
        _listView.ItemsSource = _siteUsers = items;
        // The height is the row count times the 50-unit row height, so 4 sites give 200. The list
        // is tall enough for every row, and scrolling is left to the outer ScrollView.
        _listView.HeightRequest = (items.Count * 50);
    }

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.Count > 0)
        {
            if (e.CurrentSelection[0] is SiteUser siteUser)
            {
                SiteSelected?.Invoke(this, new SiteSelectedEventArgs { SiteUser = siteUser });
                _listView.SelectedItem = null;
            }
        }
    }
}
