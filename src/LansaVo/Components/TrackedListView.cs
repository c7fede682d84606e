/*
 * A ListView that keeps its own list of ViewCells, which derived classes fill through the
 * protected field, so that a row's cell can be found from its data item.
 */
using System.Collections.Generic;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using LansaVo.IconFonts.Meta;
using LansaVo.Interfaces;
using LansaVo.Datatier.Messages;

namespace LansaVo.Components;

public class TrackedListView : ListView {
    public IEnumerable<ViewCell> ViewCells {
        get => _viewCells;
    }

    protected readonly List<ViewCell> _viewCells = new List<ViewCell>();

    protected TrackedListView(
        ListViewCachingStrategy cachingStrategy = ListViewCachingStrategy.RecycleElement
    ) : base(cachingStrategy) { }

    /// <summary>
    /// Scans from the newest cell to the oldest and compares by reference; returns null if no cell
    /// holds this item.
    /// </summary>
    public ViewCell GetViewCell(object data) {
        for (int i = _viewCells.Count - 1; i >= 0; i--) {
            ViewCell vc = _viewCells[i];
            if (vc.BindingContext == data) {
                return vc;
            }
        }
        return null;
    }
}
