/*
 * Holds one form field: a header view, an optional read-only placeholder label and an optional
 * editable control of type T. It either places them into Grid cells or appends them to a view
 * list, and can switch between viewing and editing. The two Init overloads do the same setup and
 * differ only in how the views are added to a parent. The Reset and Update methods branch on the
 * editable control's runtime type and log an error for types they do not handle. Each field
 * registers with Styles so its labels follow the theme.
 */
using LansaVo.Interfaces;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace LansaVo.Components
{
    public class Field<T> : IStyleable where T : Microsoft.Maui.Controls.View
    {
        public View HeaderComponent;
        public PlaceholderLabel ViewableComponent;
        public T EditableComponent;

        public Field(View headerComponent, string viewablePlaceholderText, T editableComponent = null)
        {
            // Five arguments select the list-based Init. With both lists null, nothing is added to
            // a parent and the caller must place the views.
            Init(null, null, headerComponent, viewablePlaceholderText, editableComponent);
        }

        public Field(string labelText, string viewablePlaceholderText, T editableComponent = null)
        {
            Init(null, null, ViewUtils.LeftLabel(labelText), viewablePlaceholderText, editableComponent);
        }

        public Field(Grid parent, Point headerPoint, Point viewableEditablePoint, View headerComponent, string viewablePlaceholderText, T editableComponent = null)
        {
            Init(parent, headerPoint, viewableEditablePoint, headerComponent, viewablePlaceholderText, editableComponent);
        }

        public Field(Grid parent, Point headerPoint, Point viewableEditablePoint, string labelText, string viewablePlaceholderText, T editableComponent = null)
        {
            Init(parent, headerPoint, viewableEditablePoint, ViewUtils.LeftLabel(labelText), viewablePlaceholderText, editableComponent);
        }

        /// <summary>
        /// The same list receives the header, then the viewable label, then the editable control,
        /// in that order.
        /// </summary>
        public Field(IList<IView> parent, string labelText, string viewablePlaceholderText, T editableComponent = null)
        {
            Init(parent, parent, ViewUtils.LeftLabel(labelText), viewablePlaceholderText, editableComponent);
        }

        /// <summary>
        /// Uses the cell after the grid's last child: the next column, and the row above that
        /// child's row, clamped to 0. For example, if the last child sits at column 1, row 1, the
        /// header goes to (2,0) and the editor to (2,1). In an empty grid they go to (0,0) and
        /// (0,1). No placeholder is passed, so ViewableComponent stays null.
        /// </summary>
        public Field(Grid parent, string labelText, T editableComponent)
        {
            var last = parent.Children.LastOrDefault() as BindableObject;
            var column = last == null ? 0 : Grid.GetColumn(last) + 1;
            var row = last == null ? 0 : Math.Max(0, Grid.GetRow(last) - 1);
            Init(parent, new Point(column, row), new Point(column, row + 1), ViewUtils.LeftLabel(labelText), null, editableComponent);
        }

        /// <summary>
        /// Grid coordinates arrive as Points and are truncated to int when the views are added.
        /// </summary>
        private void Init(Grid parent, Point labelPoint, Point viewableEditablePoint, View headerComponent, string viewablePlaceholderText, T editableComponent)
        {
            var standardLabelFontSize = ViewUtils.StandardLabelFontSize();

            HeaderComponent = headerComponent;
            // A null placeholder means there is no viewable label at all, while an empty string
            // still creates one.
            ViewableComponent = viewablePlaceholderText == null ? null : ViewUtils.RightLabel(viewablePlaceholderText);
            EditableComponent = editableComponent;

            if (HeaderComponent is Microsoft.Maui.Controls.Label headerLabel)
                headerLabel.FontSize = standardLabelFontSize;

            if (ViewableComponent != null)
                ViewableComponent.FontSize = standardLabelFontSize;

            parent?.Add(HeaderComponent, (int)labelPoint.X, (int)labelPoint.Y);
            // The viewable label and the editable control share one cell. SetMode keeps only one
            // of them visible at a time.
            if (parent != null && ViewableComponent != null) parent?.Add(ViewableComponent, (int)viewableEditablePoint.X, (int)viewableEditablePoint.Y);
            if (parent != null && EditableComponent != null) parent?.Add(EditableComponent, (int)viewableEditablePoint.X, (int)viewableEditablePoint.Y);

            Styles.RegisterStylable(this);
        }

        private void Init(IList<IView> labelParent, IList<IView> viewableEditableParent, View headerComponent, string viewablePlaceholderText, T editableComponent)
        {
            var standardLabelFontSize = ViewUtils.StandardLabelFontSize();

            HeaderComponent = headerComponent;
            ViewableComponent = viewablePlaceholderText == null ? null : ViewUtils.RightLabel(viewablePlaceholderText);
            EditableComponent = editableComponent;

            if (HeaderComponent is Microsoft.Maui.Controls.Label headerLabel)
                headerLabel.FontSize = standardLabelFontSize;

            if (ViewableComponent != null)
                ViewableComponent.FontSize = standardLabelFontSize;

            labelParent?.Add(HeaderComponent);
            if (viewableEditableParent != null && ViewableComponent != null) viewableEditableParent?.Add(ViewableComponent);
            if (viewableEditableParent != null && EditableComponent != null) viewableEditableParent?.Add(EditableComponent);

            Styles.RegisterStylable(this);
        }

        /// <summary>
        /// Blanks the viewable text and clears the editable control according to its type. A Picker
        /// loses its items as well as its selection, because -1 means nothing is selected. A
        /// StackLayout loses all its children.
        /// </summary>
        public void Reset()
        {
            if (ViewableComponent != null) ViewableComponent.Text = "";

            if (EditableComponent is Entry entry)
                entry.Text = "";
            else if (EditableComponent is Switch zwitch)
                zwitch.IsToggled = false;
            else if (EditableComponent is Picker picker)
            {
                picker.Items.Clear();
                picker.SelectedIndex = -1;
            }
            else if (EditableComponent is StackLayout stackLayout)
                stackLayout.Children.Clear();
            else
                Utils.Log(Utils.LogLevel.Error, "Field.Reset not implemented for " + typeof(T));
        }

        public void UpdateHeader(string text)
        {
            // Sets the text of each Label that ViewUtils.EachView passes in, returning true for
            // those and false for any other view.
            ViewUtils.EachView(HeaderComponent, (view) =>
            {
                if (view is Label label)
                {
                    label.Text = text;
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Entry, Label, AutoHeightEditor and BoxedLabel are handled, with BoxedLabel writing to
        /// its inner Label. Any other T is logged as an error and left unchanged.
        /// </summary>
        public void UpdateEditable(string value)
        {
            var editableComponent = EditableComponent;
            if (editableComponent is Entry entry)
                entry.Text = value;
            else if (editableComponent is Label label)
                label.Text = value;
            else if (editableComponent is AutoHeightEditor editor)
                editor.Text = value;
            else if (editableComponent is BoxedLabel boxedLabel)
                boxedLabel.Label.Text = value;
            else
                Utils.Log(Utils.LogLevel.Error, "Field.UpdateEditable(string) not implemented for " + typeof(T));
        }

        public void UpdateEditable(bool value)
        {
            var editableComponent = EditableComponent;
            if (editableComponent is CheckBox checkbox)
                checkbox.IsToggled = value;
            else if (editableComponent is Switch zwitch)
                zwitch.IsToggled = value;
            else
                Utils.Log(Utils.LogLevel.Error, "Field.UpdateEditable(bool) not implemented for " + typeof(T));
        }

        /// <summary>
        /// A missing viewable label makes this a no-op. Otherwise value must be non-null, because
        /// ToString is called on it.
        /// </summary>
        public void UpdateViewable(object value)
        {
            if (ViewableComponent == null) return;
            ViewableComponent.Text = value.ToString();
        }

        /// <summary>
        /// When disabled, all three views are hidden whatever isViewMode is. When enabled, the
        /// header shows along with exactly one of the other two. For example, SetMode(true) shows
        /// the viewable label and hides the editor. HeaderComponent must be non-null.
        /// </summary>
        public void SetMode(bool isViewMode, bool isEnabled = true)
        {
            if (!isEnabled)
            {
                HeaderComponent.IsVisible = false;
            }

            if (!isEnabled && ViewableComponent != null)
            {
                ViewableComponent.IsVisible = false;
            }

            if (!isEnabled && EditableComponent != null)
            {
                EditableComponent.IsVisible = false;
            }

            if (!isEnabled) return;

            HeaderComponent.IsVisible = true;

            if (ViewableComponent != null) ViewableComponent.IsVisible = isViewMode;
            if (EditableComponent != null) EditableComponent.IsVisible = !isViewMode;
        }

        /// <summary>
        /// Only Label views are restyled. An editable control that is not a Label, such as an
        /// Entry, keeps its own colours.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            if (HeaderComponent is Label headerLabel)
            {
                headerLabel.TextColor = theme.TextColor;
                headerLabel.FontSize = Styles.ContentFontSize(typeof(Label));
            }

            if (ViewableComponent != null)
            {
                ViewableComponent.TextColor = theme.TextColor;
                ViewableComponent.FontSize = Styles.ContentFontSize(typeof(Label));
            }

            if (EditableComponent is Label editableLabel)
            {
                editableLabel.TextColor = theme.TextColor;
                editableLabel.FontSize = Styles.ContentFontSize(typeof(Label));
            }
        }
    }
}
