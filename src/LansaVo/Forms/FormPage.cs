namespace LansaVo.Forms;

// The app's one page: App puts its root grid (forms, overlays, dialogs) in it as Content.
public class FormPage : ContentPage
{
}
