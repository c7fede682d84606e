/*
 * Shows the state of a request queue as one of three icon labels stacked in a single grid cell,
 * with a count label drawn over them. Setting IsBusy or Count re-runs Update, which chooses the
 * visible icon. Setting IsErrored re-applies the theme, so every label turns red or goes back to
 * the theme text colour. The busy icon rotates continuously, and the count uses a font 15 units
 * smaller than the icons.
 */
using System; 

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;
using LansaVo.Datatier.Messages;

namespace LansaVo.Components;

public class RequestQueueBadge : Grid, IStyleable {
    private bool _isBusy = false;
    public bool IsBusy { 
        set {
            _isBusy = value;
            Update();
        }
    }

    private bool _isErrored = false;
    public bool IsErrored { 
        get => _isErrored;
        set {
            _isErrored = value;
            Styles.RefreshStyle(this);
        }
    }

    private int _count = 0;
    public int Count { 
        set {
            _count = value;
            Update();
        }
    }

    /// <summary>
    /// Example: FontSize 30 gives icons 30 and a count of 15; FontSize 10 gives a count size of 1,
    /// because the count size never drops below 1.
    /// </summary>
    public double FontSize {
        set {
            _queueEmptyLabel.FontSize = value;
            _queueOccupiedLabel.FontSize = value;
            _queueBusyLabel.FontSize = value; 
            _countLabel.FontSize = Math.Max(1, value - 15);
        }
    }

    private readonly Label _queueEmptyLabel, _queueOccupiedLabel, _queueBusyLabel; 
    private readonly Label _countLabel;

    public RequestQueueBadge() {
        ViewUtils.FillAndExpand(this);

        _queueEmptyLabel = new Label { Text = "\uF058", };
        _queueOccupiedLabel = new Label { Text = "\uF111", };
        _queueBusyLabel = new Label { Text = "\uF1CE", };

        foreach (var label in new Label[] { _queueEmptyLabel, _queueOccupiedLabel, _queueBusyLabel, }) {
            label.VerticalOptions = LayoutOptions.FillAndExpand;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.FontFamily = FontAwesome.FontFamily;
        }

        ViewUtils.RotateForever(_queueBusyLabel, 1000);

        _countLabel = new Label { 
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
        };

        // One auto-sized row and one auto-sized column, so all four labels share the same cell and
        // overlap.
        RowDefinitions = ViewUtils.RowDefinitions(GridLength.Auto);
        ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Auto);

        Children.Add(_queueEmptyLabel);
        Children.Add(_queueOccupiedLabel);
        Children.Add(_queueBusyLabel);
        Children.Add(_countLabel);

        // Applies the initial state (not busy, count 0), which shows only the empty-queue icon.
        Update();

        Styles.RegisterStylable(this);
    }

    /// <summary>
    /// When not busy, a count of 0 shows the empty icon and a positive count shows the occupied
    /// icon; when busy, only the spinning icon shows. A negative count shows no icon at all. The
    /// count text depends only on the count, so a positive number stays visible over the busy icon.
    /// </summary>
    private void Update() {
        _queueEmptyLabel.IsVisible = !_isBusy && _count == 0;
        _queueOccupiedLabel.IsVisible = !_isBusy && _count > 0;
        _queueBusyLabel.IsVisible = _isBusy;
        _countLabel.Text = (_count > 0 ? _count.ToString() : "");
    }

    public void RefreshStyles(Styles.Theme theme) {
        _queueEmptyLabel.TextColor = _isErrored ? Colors.Red : theme.TextColor;
        _queueOccupiedLabel.TextColor = _isErrored ? Colors.Red : theme.TextColor;
        _queueBusyLabel.TextColor = _isErrored ? Colors.Red : theme.TextColor;
        _countLabel.TextColor = _isErrored ? Colors.Red : theme.TextColor;
    }
}
