/*
 * Builds one 50-unit-high row for the site list, with the site name on the left, a fixed icon-font
 * glyph on the right and a faint separator along the bottom. The row fills its label from the
 * SiteUser bound to it. It takes its colors and font sizes from the current theme when it is built
 * and again whenever RefreshStyles is called.
 */
using LansaVo.Components;
using LansaVo.Datatier.Maindefs;
using LansaVo.Interfaces;

namespace LansaVo.Forms;

public class SiteSelectionFormViewCellContent : ContentView, IStyleable
{
    public readonly Label SiteLabel;
    public readonly Label IconLabel;
    public readonly Separator Separator;

    public SiteSelectionFormViewCellContent()
    {
        // This 50-unit height is the per-row figure that SiteSelectionForm.Show multiplies by when
        // it sizes the list.
        Content = new StackLayout
        {
            Spacing = 0,
            HeightRequest = 50,
            Children =
            {
                 new StackLayout
                {
                    Spacing = 7,
                    Padding = new Thickness(15,0,15,0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        (SiteLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        }),
                        (IconLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = IconFonts.Meta.FontAwesome.FontFamily,
                            Text = "\uF138"
                        })
                    }
                },
                (Separator = new Separator
                {
                    Opacity = 0.1,
                    VerticalOptions = LayoutOptions.End
                })
            }
        };

        Styles.RegisterStylable(this);
        // Applies the current theme straight away, so a newly created row is styled before any
        // later theme change.
        RefreshStyles(Styles.CurrentTheme);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // When the context is not a SiteUser, such as null, the label keeps whatever text it
        // already had.
        if (BindingContext is SiteUser siteUser)
        {
            SiteLabel.Text = siteUser.siteName;
        }
    }

    public void RefreshStyles(Styles.Theme theme)
    {
        // A transparent background lets the frame's primary color, set by the form, show through
        // each row.
        BackgroundColor = Colors.Transparent;
        SiteLabel.TextColor = theme.TextColor;
        SiteLabel.FontSize = Styles.ContentFontSize(typeof(Label));
        IconLabel.TextColor = theme.TextColor;
        // The glyph uses the header font size while the name uses the content size, so the icon
        // draws larger than the text.
        IconLabel.FontSize = Styles.HeaderFontSize(typeof(Label));
        // The separator takes the text color, and the 0.1 opacity set in the constructor keeps it
        // faint.
        Separator.BackgroundColor = theme.TextColor;
    }
}
