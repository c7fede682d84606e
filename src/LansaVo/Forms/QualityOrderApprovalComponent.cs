/*
 * Builds a padded block that stacks up to four boxed text labels for a quality order approval: a
 * kind line, "Internal Notes: " plus the message, a completion line, and "Completion Notes: " plus
 * the completion notes. Each piece is added only when its string is non-empty, and the matching
 * field stays null otherwise. The constructor registers the view with Styles and applies the
 * current theme right away. RefreshStyles then sets the header-colored background and the content
 * font size on whichever labels exist.
 */
using LansaVo.Components;
using Microsoft.Maui.Controls;

namespace LansaVo.Forms
{
    public class QualityOrderApprovalComponent : ContentView, Interfaces.IStyleable
    {
        BoxedLabel _completionNotesBoxedLabel;
        BoxedLabel _completionTextLabel;
        BoxedLabel _kindTextLabel;

        BoxedLabel _messageBoxedLabel;



        /// <summary>
        /// Display order is fixed: kind, message, completion text, completion notes. A null or
        /// empty argument leaves that row out entirely, so passing all four empty gives an empty
        /// stack.
        /// </summary>
        public QualityOrderApprovalComponent(string kindText, string message, string completionText, string completionNotes)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;
            Padding = 10;

            StackLayout innerStackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };

            if (!string.IsNullOrEmpty(kindText))
            {
                innerStackLayout.Children.Add(_kindTextLabel = new BoxedLabel(kindText));
            }

            if (!string.IsNullOrEmpty(message))
            {
                innerStackLayout.Children.Add(_messageBoxedLabel = new BoxedLabel("Internal Notes: " + message));
            }

            if (!string.IsNullOrEmpty(completionText))
            {
                innerStackLayout.Children.Add(_completionTextLabel = new BoxedLabel(completionText));
            }

            if (!string.IsNullOrEmpty(completionNotes))
            {
                innerStackLayout.Children.Add(_completionNotesBoxedLabel = new BoxedLabel("Completion Notes: " + completionNotes));
            }

            Content = innerStackLayout;

            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        #region Methods

        /// <summary>
        /// Called at construction and again through the Styles registration when the theme changes.
        /// Each label is null-checked because the constructor creates only the labels whose text
        /// was non-empty. Only the two free-text notes labels are made italic.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            this.BackgroundColor = theme.TableHeaderColor;

            if (_completionNotesBoxedLabel != null)
            {
                _completionNotesBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
                _completionNotesBoxedLabel.Label.FontAttributes = FontAttributes.Italic;
            }
            if (_completionTextLabel != null)
            {
                _completionTextLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
            }
            if (_kindTextLabel != null)
            {
                _kindTextLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
            }
            if (_messageBoxedLabel != null)
            {
                _messageBoxedLabel.Label.FontSize = Styles.ContentFontSize(typeof(Label));
                _messageBoxedLabel.Label.FontAttributes = FontAttributes.Italic;
            }
        }

        #endregion
    }
}
