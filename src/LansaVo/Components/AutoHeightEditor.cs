/*
 * An editor that grows with its text and never measures shorter than a per-platform minimum
 * height. It is recoloured from the current theme whenever styles are refreshed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class AutoHeightEditor : Editor, IStyleable
    {
        public AutoHeightEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
            Styles.RegisterStylable(this);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The base measurement is kept and only its requested height is raised. On Android a
            // request of 40 becomes 90, while 120 is left alone. iOS uses 70 instead, and other
            // platforms return the base result unchanged.
            var measure = base.OnMeasure(widthConstraint, heightConstraint);

            if (DeviceInfo.Platform == DevicePlatform.Android) {

                var height = measure.Request.Height;

                var min = 90;
                if (height < min) {
                    measure.Request = new Size(measure.Request.Width, min);
                }
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS) {

                var height = measure.Request.Height;

                var min = 70;
                if (height < min) {
                    measure.Request = new Size(measure.Request.Width, min);
                }
            }

            return measure;
        }

        #region IStyleable

        /// <summary> Call RefreshStyle() on auto height editors when a theme change occurs </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android) {
                BackgroundColor = Colors.Transparent;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS) {
                BackgroundColor = theme.PrimaryColor;
            }

            TextColor = theme.TextColor;
            // The placeholder uses the theme text colour at half opacity, so it reads as a fainter
            // version of typed text.
            PlaceholderColor = Color.FromRgba(theme.TextColor.Red, theme.TextColor.Green, theme.TextColor.Blue, 0.5);
        }

        #endregion
    }
}
