namespace LansaVo.Components;

// The overlay App keeps over its forms for viewing an image; nothing shows it yet.
public class ImageViewerOverlay : ContentView
{
}
