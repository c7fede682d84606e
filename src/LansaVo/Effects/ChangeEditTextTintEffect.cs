/*
 * Declares an attached UnderlineColor property that any bindable view can carry, and a routing
 * effect whose platform handler is resolved by the id passed to the base constructor. A view that
 * was never assigned a color reads default(Color), which is null.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LansaVo.Effects;

public class ChangeEditTextTintEffect : RoutingEffect
{
    public static readonly BindableProperty UnderlineColorProperty = BindableProperty.CreateAttached("UnderlineColor", typeof(Color), typeof(ChangeEditTextTintEffect), default(Color));

    public static Color GetUnderlineColor(BindableObject view)
    {
        return (Color)view.GetValue(UnderlineColorProperty);
    }

    public static void SetUnderlineColor(BindableObject view, Color value)
    {
        view.SetValue(UnderlineColorProperty, value);
    }

    public ChangeEditTextTintEffect() : base("LansaVo.ChangeEditTextTintEffect")
    {
    }
}
