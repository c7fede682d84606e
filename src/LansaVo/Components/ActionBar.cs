/*
 * Lays out a horizontal bar from an ordered list of sections. Every change to Sections rebuilds a
 * fresh one-row grid with one column per section, sized by that section's GridLength, and places
 * each section's view in its own column. Subclasses add their sections in their constructors and
 * extend RefreshStyles after calling the base version.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using LansaVo.Interfaces;

namespace LansaVo.Components
{
    public class ActionBar : ContentView, IStyleable
    {
        #region Fields

        protected Grid _grid;
        public readonly ObservableCollection<FormHeaderSection> Sections = new ObservableCollection<FormHeaderSection>();

        #endregion

        #region Constructors

        public ActionBar()
        {
            // Any add, remove or replace rebuilds the whole grid, so adding three sections one at
            // a time builds it three times.
            Sections.CollectionChanged += (sender, args) => RebuildLayout();
            Styles.RegisterStylable(this);
        }

        #endregion

        #region Methods

        protected virtual void RebuildLayout()
        {
            _grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = ViewUtils.RowDefinitions(GridLength.Auto)
            };

            var columnDefinitions = new ColumnDefinitionCollection();
            foreach (var section in Sections)
                columnDefinitions.Add(new ColumnDefinition { Width = section.GridLength });

            _grid.ColumnDefinitions = columnDefinitions;

            // The index advances even for a section with no view, so sections [Star, no view,
            // Auto] leave column 1 empty and put the third view in column 2.
            var i = 0;
            foreach (var section in Sections)
            {
                if (section.View != null)
                    _grid.Add(section.View, i, 0);

                i++;
            }

            Content = _grid.FillAndExpand();
        }

        public virtual void RefreshStyles(Styles.Theme theme)
        {
            BackgroundColor = theme.PrimaryColor;
        }

        #endregion
    }
}
