namespace LansaVo;

using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public static class ViewExtensions
{
    /// <summary>
    /// Each call adds another recognizer, so calling it twice runs both actions on one tap.
    /// </summary>
    public static void OnTap(this IList<IGestureRecognizer> gestureRecognizers, Action action)
    {
        gestureRecognizers.Add(new TapGestureRecognizer()
        {
            Command = new Command(() => action())
        });
    }

    /// <summary>
    /// Fades background color from current color to given color.
    /// </summary>
    /// <param name="view"></param>
    /// <param name="targetColor">Color to which to fade, will be cached by the animation framework on the stack.</param>
    /// <param name="length">Optional length, defaults to 250ms.</param>
    /// <param name="easing">Optional easing</param>
    /// <returns></returns>
    public static Task FadeBackgroundColorTo(this VisualElement view, Color targetColor, uint length = 250, Easing? easing = null)
    {
        if (view == null)
        {
            throw new ArgumentNullException(nameof(view));
        }

        easing ??= Easing.Linear;
        var tcs = new TaskCompletionSource<bool>();
        // A null background is treated as transparent, so the fade starts from fully clear.
        var sourceColor = view.BackgroundColor ?? Colors.Transparent;
        var animationName = "FadeToColor";
        
        // Each channel is interpolated linearly at 16 ms steps. From (0,0,0,0) to (1,1,1,1), d =
        // 0.5 gives (0.5,0.5,0.5,0.5).
        view.Animate(animationName, d => 
            view.BackgroundColor = Color.FromRgba(
                sourceColor.Red + d * (targetColor.Red - sourceColor.Red),
                sourceColor.Green + d * (targetColor.Green - sourceColor.Green),
                sourceColor.Blue + d * (targetColor.Blue - sourceColor.Blue),
                sourceColor.Alpha + d * (targetColor.Alpha - sourceColor.Alpha)
            ), 16, length, easing, finished: (f, a) => tcs.SetResult(a));

        return tcs.Task;
    }
}
