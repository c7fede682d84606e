/*
 * Static helpers for building and inspecting MAUI views. They cover positioning and fill options,
 * grid row and column definitions, pre-styled label and button factories, loading and selecting
 * picker items, a depth-first walk over a view tree, and an endlessly repeating rotation. Several
 * helpers build on one another: PopulatePicker selects through SetPickerItem, the Action form of
 * EachView wraps the stoppable Func form, the count overloads of ColumnDefinitions and
 * RowDefinitions feed their params overloads, and Tapped attaches its handler through the OnTap
 * extension on a gesture recognizer list.
 */
namespace LansaVo;

using LansaVo.Components;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

/// <summary>
/// View Utilities
/// </summary>
public static class ViewUtils
{
    public static T AbsoluteFill<T>(this T view)
    {
        // Anything that is not a View is returned untouched, so the call can sit in any fluent
        // chain.
        if (view is not View visualElement) return view;

        // With the All flag these bounds are proportional, so the view starts at the top-left
        // corner and takes the full width and height of its AbsoluteLayout.
        AbsoluteLayout.SetLayoutBounds(visualElement, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(visualElement, AbsoluteLayoutFlags.All);
        
        return view;
    }

    public static bool Any(Func<VisualElement, bool> testFunc, params VisualElement[] views)
    {
        // Returns false when no views are passed.
        return views.Any(view => testFunc.Invoke(view));
    }

    /// <summary>
    /// Make a collection of the same lengths
    /// </summary>
    public static ColumnDefinitionCollection ColumnDefinitions(int count, GridLength length)
    {
        // Passes the sequence that Utils.Repeat produces from count and a function returning
        // length to the params overload.
        return ColumnDefinitions(Utils.Repeat(count, () => length).ToArray());
    }

    /// <summary>
    /// Generate column definition collection from lengths
    /// </summary>
    public static ColumnDefinitionCollection ColumnDefinitions(params GridLength[] lengths)
    {
        var columnDefinitions = new ColumnDefinitionCollection();
        foreach (var item in lengths)
        {
            columnDefinitions.Add(new ColumnDefinition()
            {
                Width = item
            });
        }
        return columnDefinitions;
    }

    /// <summary>
    /// Evaluate over every view using depth first algorithm.
    /// </summary>
    /// <param name="rootView"></param>
    /// <param name="callback"></param>
    public static void EachView(this VisualElement rootView, Action<VisualElement> callback)
    {
        // The wrapper lambda always returns false, so the walk never stops early and visits the
        // whole tree.
        EachView(rootView, (v) =>
        {
            if (v != null)
                callback(v);

            return false;
        });
    }

    /// <summary>
    /// Evaluate over every view using depth first algorithm.
    /// 
    /// If the callback returns true, the algorithm stops.
    /// </summary>
    /// <param name="rootView"></param>
    /// <param name="callback"></param>
    public static void EachView(this VisualElement rootView, Func<VisualElement, bool> callback)
    {
        // Each inner stack holds the unvisited siblings at one depth, and the outer stack holds
        // one such frame per level. A Stack built from a list pops its last element first, so
        // siblings are visited in reverse of their Children order. Parents are still visited
        // before their children.
        var stack = new Stack<Stack<VisualElement>>();
        stack.Push(new Stack<VisualElement>(new List<VisualElement> { rootView }));
        while (stack.Count > 0)
        {
            var curr = stack.Peek();

            // Once a level's siblings are used up, its frame is dropped and the walk resumes with
            // the remaining siblings of the level above.
            if (curr.Count == 0)
            {
                // Remove the state
                stack.Pop();
                continue;
            }

            var viewItem = curr.Pop();
            // A null item, such as a page with no Content, skips the callback. It matches none of
            // the type checks below, so it adds no children either. Returning true from the
            // callback ends the entire walk at once, not just the current branch.
            if (viewItem != null && callback.Invoke(viewItem))
            {
                return;
            }

            IList<VisualElement> children = null;
            if (viewItem is ContentPage contentPage)
            {
                children = new List<VisualElement> { contentPage.Content };
            }
            else if (viewItem is ContentView view)
            {
                children = new List<VisualElement> { view.Content };
            }
            else if (viewItem is ScrollView scrollView)
            {
                children = new List<VisualElement> { scrollView.Content };
            }
            else if (viewItem is TrackedListView listView)
            {
                // If reading the cells throws, the message is logged and any cells collected
                // before the exception are still pushed and visited.
                try
                {
                    children = new List<VisualElement>();
                    foreach (var cell in listView.ViewCells)
                    {
                        var cellView = cell.View;
                        if (cellView != null)
                        {
                            children.Add(cellView);
                        }
                    }
                }
                catch(Exception e)
                {
                    Utils.Log(e.Message);
                }
            }
            else if (viewItem is StackLayout stackLayout)
            {
                children = stackLayout.Children.Cast<VisualElement>().ToList();
            }
            else if (viewItem is AbsoluteLayout absoluteLayout)
            {
                children = absoluteLayout.Children.Cast<VisualElement>().ToList();
            }
            else if (viewItem is Grid grid)
            {
                children = grid.Children.Cast<VisualElement>().ToList();
            }
            // Types not listed here, including any other layout, are treated as leaves and their
            // contents are not visited.
            if (children != null)
            {
                stack.Push(new Stack<VisualElement>(children));
            }
        }
    }

    public static T Fill<T>(T view)
    {
        // Like AbsoluteFill, this returns non-View values unchanged.
        if (view is not View visualElement) return view;

        visualElement.HorizontalOptions = LayoutOptions.Fill;
        visualElement.VerticalOptions = LayoutOptions.Fill;

        return view;
    }

    public static T FillAndExpand<T>(this T view)
    {
        if (view is not View visualElement) return view;

        visualElement.HorizontalOptions = LayoutOptions.FillAndExpand;
        visualElement.VerticalOptions = LayoutOptions.FillAndExpand;

        return view;
    }

    public static string GetCustomFont(string fontName)
    {
        // On Android the name is turned into a file-and-family reference, so "Roboto" becomes
        // "Roboto.ttf#Roboto". Other platforms get the plain name.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return $"{fontName}.ttf#{fontName}";
        }

        return fontName;
    }

    /// <summary>
    /// Walks the Parent chain up to the root and joins the type names, for example "Label &lt; Grid
    /// &lt; ContentPage". The do-while reads element before any null check, so a null argument
    /// throws.
    /// </summary>
    public static string GetParentTypeTrace(Element element)
    {
        var trace = "";
        do
        {
            trace += element.GetType().Name;
            element = element.Parent;
            if (element != null)
            {
                trace += " < ";
            }
        } while (element != null);
        return trace;
    }

    public static string GetPickerItem(Picker picker)
    {
        // An index of -1 means nothing is selected, and it maps to null rather than an item.
        if (picker.SelectedIndex == -1)
        {
            return null;
        }
        return picker.Items[picker.SelectedIndex];
    }

    public static void GridAddRow(this Grid grid, int index, params View[] views)
    {
        for (var i = 0; i < views.Length; i++)
        {
            // Grid.Add takes the column before the row, so views[i] lands in column i of row
            // index. For instance, three views with index 2 fill cells (0,2), (1,2) and (2,2).
            grid.Add(views[i], i, index);
        }
    }

    public static void AddWithSpan(this Grid grid, View view, int row, int column, int rowSpan)
    {
        // The parameters are declared row then column, but Grid.Add expects column then row, hence
        // the swapped order.
        grid.Add(view, column, row);
        Grid.SetRowSpan(view, rowSpan);
    }

    public static Label LeftLabel(string text)
    {
        var label = new Label();
        label.Text = text;
        label.TextColor = Color.FromRgba("000000FF");
        label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        label.LineBreakMode = LineBreakMode.TailTruncation;
        label.FontAttributes = FontAttributes.Bold;
        label.HorizontalTextAlignment = TextAlignment.Start;
        label.VerticalTextAlignment = TextAlignment.Start;
        return label;
    }

    /// <summary>
    /// Applies the same defaults as the string overload. The builder runs after them, so anything
    /// it sets overrides those defaults.
    /// </summary>
    public static Label LeftLabel(Action<Label> builder)
    {
        var label = new Label();
        label.TextColor = Color.FromRgba("000000FF");
        label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        label.LineBreakMode = LineBreakMode.TailTruncation;
        label.FontAttributes = FontAttributes.Bold;
        label.HorizontalTextAlignment = TextAlignment.Start;
        label.VerticalTextAlignment = TextAlignment.Start;

        builder(label);

        return label;
    }

    public static PlaceholderLabel RightLabel(string placeholderText, string text = "")
    {
        return new PlaceholderLabel()
        {
            Text = text,
            PlaceholderText = placeholderText,
            TextColor = Color.FromRgba("000000FF"),
            PlaceholderTextColor = Color.FromRgba("A0A0A0FF"),
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            LineBreakMode = LineBreakMode.TailTruncation,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Start,
        };
    }

    /// <summary>
    /// Spin a view indefinitely
    /// </summary>
    /// <param name="element">VisualElement to be rotated</param>
    /// <param name="length">Optional length, defaults to 250ms.</param>
    /// <param name="easing">Optional easing</param>
    public static void RotateForever(VisualElement element, uint length = 250, Easing easing = null)
    {
        easing ??= Easing.Linear;
        // The start angle is read once, here. Every repetition runs from that angle to 360, taking
        // length milliseconds per turn.
        var rotationAnimation = new Animation(
            (f) => element.Rotation = f,
            element.Rotation,
            360
        );

        // The repeat callback always returns true, so the turn restarts until the "RotateForever"
        // animation is aborted on the element. When the animation ends, the finished callback
        // resets Rotation to 0.
        rotationAnimation.Commit(element, "RotateForever", 16, length, easing, (f, b) => element.Rotation = 0, () => true);
    }

    /// <summary>
    /// Make a collection of the same lengths
    /// </summary>
    public static RowDefinitionCollection RowDefinitions(int count, GridLength length)
    {
        return RowDefinitions(Utils.Repeat(count, () => length).ToArray());
    }

    /// <summary>
    /// Generate row definition collection from lengths
    /// </summary>
    public static RowDefinitionCollection RowDefinitions(params GridLength[] lengths)
    {
        var rowDefinitions = new RowDefinitionCollection();
        foreach (var item in lengths)
        {
            rowDefinitions.Add(new RowDefinition()
            {
                Height = item
            });
        }
        return rowDefinitions;
    }

    /// <summary>
    /// Set picker item by string value.
    /// </summary>
    /// <param name="picker"></param>
    /// <param name="comparer">Method to compare picker items</param>
    /// <returns>Index of set item. Returns -1 if failed to find a matched item.</returns>
    public static int SetPickerItem(Picker picker, Func<string, bool> comparer)
    {
        // The first item the comparer accepts is selected. If none matches, SelectedIndex is left
        // unchanged.
        for (var i = 0; i < picker.Items.Count; i++)
        {
            if (comparer(picker.Items[i]))
            {
                picker.SelectedIndex = i;
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Standard action button
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static PaddingButton StandardButton(string text)
    {
        return new PaddingButton()
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.End,
            Label = new Label()
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }
        };
    }

    public static double StandardLabelFontSize()
    {
        return Device.GetNamedSize(NamedSize.Small, typeof(Label));
    }

    public static Thickness StandardFormPadding()
    {
        // The int converts implicitly to a Thickness of 10 on every side.
        return 10;
    }

    /// <summary>
    /// Shortcut to attach a handler for tapping the view.
    /// </summary>
    public static void Tapped(View view, Action<object, EventArgs> handler)
    {
        view.GestureRecognizers.OnTap(() =>
        {
            // The handler receives the view as sender and null as the event args.
            handler?.Invoke(view, null);
        });
    }

    public static void PopulatePicker(Picker picker, IEnumerable<string> items, string selectedItem, bool useFirstIfSelectedIsNull = true, bool addNullIdItem = true)
    {
        // Works on a copy, so the caller's sequence is never modified.
        var pickerItems = items.ToList();
        // The empty entry is added only once, even if items already contains "".
        if (addNullIdItem == true && !pickerItems.Contains(""))
        {
            pickerItems.Insert(0, "");
        }
        // Sorting happens after the insert, and "" sorts before any non-empty string, so the empty
        // entry still ends up at index 0.
        pickerItems.Sort((a, b) => a.CompareTo(b));

        picker.Items.Clear();
        foreach (var item in pickerItems)
        {
            picker.Items.Add(item);
        }

        // This branch is reached only when items is empty and addNullIdItem is false.
        if (pickerItems.Count == 0)
        {
            // Nothing left, do nothing
            return;
        }

        // With the empty entry present, index 0 selects that blank entry rather than the first
        // real item.
        if (selectedItem == null && useFirstIfSelectedIsNull == true)
        {
            picker.SelectedIndex = 0;
            return;
        }

        if (selectedItem != null)
        {
            // For items "b" and "a" with the empty entry added, the list becomes "", "a", "b", so
            // a selectedItem of "b" selects index 2. A value not in the list selects nothing.
            SetPickerItem(picker, otherItem => selectedItem == otherItem);
        }
    }
}
