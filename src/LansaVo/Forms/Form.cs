/*
 * Base view for app screens. A form starts fully transparent with a clear background and fills its
 * parent. A title change is announced through an event, and subclasses override empty async hooks
 * for show, hide, notifications and context-menu clicks.
 */
namespace LansaVo.Forms;

using _Maui = Microsoft.Maui.Controls;
using _Maui2 = Microsoft.Maui.Graphics;
using LansaVo.Datatier.Notifications;

public abstract class Form : ContentView
{
    public string Title
    {
        get => _title;
        // Raises TitleChanged on every assignment, even when the new title equals the old one.
        set
        {
            _title = value;
            TitleChanged?.Invoke(this, new TitleChangedEventArgs
            {
                Title = value
            });
        }
    }

    string _title = "";

    public EventHandler<TitleChangedEventArgs> TitleChanged;
    public bool HeaderVisible = true;
    public bool MenuVisible = true;

    public Form()
    {
        // Starting at opacity 0 keeps the form invisible until something raises its Opacity.
        Opacity = 0;
        BackgroundColor = _Maui2.Colors.Transparent;
        this.FillAndExpand();
    }

    public virtual async Task ProcessNotification(Notification notification)
    {
    }

    public virtual async Task Hide()
    {
    }

    public virtual async Task Show()
    {
    }

    public virtual async Task ContextMenuClicked()
    {
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public string Title = "";
    }
}
