using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;

namespace LansaVo.Components;

// <summary>
// A base class for a thin panel that is either horizontal or vertical
// </summary>
public class Separator : BoxView {
    public bool IsVertical {
        get => _isVertical;
        set {
            _isVertical = value;
            Update();
        }
    }

    public double Thickness {
        get => _thickness;
        set {
            _thickness = value;
            Update();
        }
    }

    private double _thickness = 1;
    private bool _isVertical;
 
    public Separator() {
        Update();
    }

    /// <summary>
    /// A value of -1 resets the size request on the other axis, so switching orientation drops the
    /// old thickness there.
    /// </summary>
    private void Update() {
        if(_isVertical) {
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.FillAndExpand;
            WidthRequest = _thickness;
            HeightRequest = -1;
        } else {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;
            HeightRequest = _thickness;
            WidthRequest = -1;
        }
    }
}
