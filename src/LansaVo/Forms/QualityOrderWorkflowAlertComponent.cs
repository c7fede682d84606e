/*
 * Shows a tappable, full-width alert banner holding one line of text, colored by its Kind. A tap
 * raises Tapped with null event args. The banner registers itself with Styles so that
 * RefreshStyles re-applies the font size and the kind-specific theme colors.
 */
using System;
using LansaVo.Components;
using Microsoft.Maui.Controls;

namespace LansaVo.Forms
{
    public class QualityOrderWorkflowAlertComponent : ExtendedFrame, Interfaces.IStyleable
    {
        public enum Kind
        {
            AlternatePartsAvailable
        }

        private readonly Label _label;
        private Kind _kind;

        /// <summary>
        /// A plain delegate field rather than an event, so assigning it replaces any earlier
        /// handler. When it is unset, a tap does nothing.
        /// </summary>
        public EventHandler Tapped;

        public QualityOrderWorkflowAlertComponent(string message, Kind kind)
        {
            _kind = kind;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;
            Padding = 10;
            _label = new Label() { Text = message };
            Content = _label;
            GestureRecognizers.OnTap(() =>
            {
                Tapped?.Invoke(this, null);
            });

            Styles.RegisterStylable(this);
            Styles.RefreshStyle(this);
        }

        #region Methods

        /// <summary>
        /// Colors are set only for Kind.AlternatePartsAvailable, which is currently the only kind.
        /// Any other kind would keep the default colors and get only the border and font settings.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            BorderThickness = 0;
            _label.FontSize = Styles.ContentFontSize(typeof(Label));

            if (_kind == Kind.AlternatePartsAvailable)
            {
                this.BackgroundColor = theme.AlternatePartsAvailableAlert;
                _label.TextColor = theme.AlternatePartsAvailableAlertText;
            }
        }

        #endregion
    }
}
