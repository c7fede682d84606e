/*
 * An icon-font glyph in a one-cell grid whose colour reports connection state. The glyph uses the
 * theme text colour when connected, and red when disconnected or when IsFakeDisconnected is set.
 * Each flag setter asks Styles to refresh this badge, so the colour is recomputed from both flags.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

using LansaVo.Interfaces;
using LansaVo.IconFonts.Meta;

namespace LansaVo.Components
{
    public class ConnectionBadge : Grid, IStyleable
    {
        #region Fields

        bool _isConnected;
        bool _isFakeDisconnected;

        readonly Label _connectedLabel;

        #endregion

        #region Properties

        /// <summary>
        /// Write-only; forwards the value straight to the glyph label.
        /// </summary>
        public double FontSize
        {
            set => _connectedLabel.FontSize = value;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                Update();
            }
        }

        public bool IsFakeDisconnected
        {
            get { return _isFakeDisconnected; }
            set
            {
                _isFakeDisconnected = value;
                Update();
            }
        }

        #endregion

        #region Constructors

        public ConnectionBadge()
        {
            this.FillAndExpand();

            _connectedLabel = new Label
            {
                Text = "\uf1eb",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            _connectedLabel.FontFamily = FontAwesome.FontFamily;

            RowDefinitions = ViewUtils.RowDefinitions(GridLength.Auto);

            ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Auto);

            Children.Add(_connectedLabel);

            Styles.RegisterStylable(this);

            // Applies the initial colour. Both flags start false, so the glyph begins red.
            Update();
        }

        #endregion

        #region Update

        void Update()
        {
            Styles.RefreshStyle(this);
        }

        #endregion

        #region  IStyleable

        public void RefreshStyles(Styles.Theme theme)
        {
            // IsFakeDisconnected wins over IsConnected, so a connected but fake-disconnected badge
            // still shows red.
            _connectedLabel.TextColor = (_isConnected && !_isFakeDisconnected ? theme.TextColor : Colors.Red);
        }

        #endregion
    }
}
