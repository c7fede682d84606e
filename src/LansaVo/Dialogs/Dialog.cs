/*
 * A modal overlay: a centred card with an optional title, a content area filled by subclasses and
 * up to two tap targets, shown by Show and answered through the Task it returns. The static
 * CurrentDialog keeps one dialog in front, since Show first cancels whatever is current. Each way
 * out runs a Returning hook that may veto it, then Closing, hiding and Closed, and finally
 * completes the pending task with a Result. Subclasses supply GetValue, which is read only for
 * positive answers.
 */
using LansaVo.Components;
using LansaVo.Interfaces;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using Styles = LansaVo.Styles;

namespace LansaVo.Dialogs
{
    public abstract class Dialog : ScrollView, IStyleable
    {
        /// <summary>
        /// Outcome of one Show call. IsNegative is just !IsPositive, so cancelled results also
        /// count as negative, and converting to bool yields true only for a positive answer.
        /// </summary>
        public class Result
        {
            public bool IsCanceled, IsPositive;

            public bool IsNegative => !IsPositive;
            public object Value;

            public static implicit operator bool(Result result) => result.IsPositive;
          
        }

        /// <summary>
        /// The dialog now open, shared across all subclasses; Opening sets it and Closing clears
        /// it.
        /// </summary>
        protected static Dialog CurrentDialog;

        protected Frame Frame;
        public View Content
        {
            get => ContentView.Content;
            set => ContentView.Content = value;
        }
        protected readonly ContentView ContentView;

        /// <summary>
        /// Pending answer for the current Show; it is null when no Show is waiting.
        /// </summary>
        private TaskCompletionSource<Result> _completedTaskSource;

        protected readonly ContentView RootContentView;
        private readonly Grid _buttonGrid;

        protected readonly Label TitleLabel, NegativeLabel, PositiveLabel;
        protected readonly ContentView 
            NegativeLabelContainer, 
            PositiveLabelContainer;

        protected abstract object GetValue();

        public static bool IsDialogVisible => CurrentDialog != null;
        /// <summary>
        /// Builds the card once as Frame, then RootContentView, then a vertical stack of title,
        /// content and a one-row button grid; the dialog starts hidden and Show makes it visible.
        /// </summary>
        protected Dialog()
        {
            int cornerSpacing = (Utils.IsLargeDevice() ? 15 : 10);
            TitleLabel = new Label
            {
                Margin = new Thickness(cornerSpacing, cornerSpacing, cornerSpacing, 5),

                TextColor = Colors.Black,
                FontSize = Device.GetNamedSize(Utils.IsLargeDevice() ? NamedSize.Large : NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
            ContentView = new ContentView()
            {
                Margin = new Thickness(cornerSpacing, 5, cornerSpacing, 0),
            };
            NegativeLabel = new Label
            {
                FontSize = Device.GetNamedSize(Utils.IsLargeDevice() ? NamedSize.Large : NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start
            };
            PositiveLabel = new Label
            {
                FontSize = Device.GetNamedSize(Utils.IsLargeDevice() ? NamedSize.Large : NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
            };
            NegativeLabelContainer = new ContentView
            {
                Content = NegativeLabel,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PositiveLabelContainer = new ContentView
            {
                Content = PositiveLabel,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            NegativeLabelContainer.GestureRecognizers.OnTap(ReturnNegativeResult);
            PositiveLabelContainer.GestureRecognizers.OnTap(ReturnPositiveResult);
            IsVisible = false;

            float shortestDeviceLength = Utils.ShortestDeviceLength();
            // Card width is a fraction of the device's shortest side: a large device at 800 gives
            // 400 (0.5), a large one at 600 gives 420 (0.7), and any other device at 400 gives 360
            // (0.9).
            Frame = new Frame()
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = shortestDeviceLength * (Utils.IsLargeDevice()
                    ? (shortestDeviceLength > 750f ? .5f : 0.7f) : 0.9f),
                Padding = 0,
                Margin = 10,
                IsClippedToBounds = true,
                Content = RootContentView = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        Spacing = 0,
                        Padding = 0,
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            TitleLabel, ContentView, 
                            (_buttonGrid = new Grid
                            {
                                Padding = new Thickness(0, 1, 0, 0), RowSpacing = 0, ColumnSpacing = 1, Margin = 0, BackgroundColor = Colors.Transparent,
                                ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star, GridLength.Star), RowDefinitions = ViewUtils.RowDefinitions(GridLength.Star)
                            })
                        }
                    }
                }
            };
            // Initial placement only; Show clears this row and rebuilds it with the buttons it
            // actually uses.
            _buttonGrid.GridAddRow(0, NegativeLabelContainer, PositiveLabelContainer);
            // Android gets edge-aligned buttons, a left-aligned title, small corners and a shadow;
            // other platforms get centred buttons and title, rounder corners and no shadow.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                NegativeLabel.HorizontalOptions = LayoutOptions.Start;
                PositiveLabel.HorizontalOptions = LayoutOptions.End;

                NegativeLabel.Margin = new Thickness(cornerSpacing, cornerSpacing, cornerSpacing, cornerSpacing);
                PositiveLabel.Margin = new Thickness(cornerSpacing, cornerSpacing, cornerSpacing, cornerSpacing);

                TitleLabel.HorizontalTextAlignment = TextAlignment.Start;

                Frame.CornerRadius = 3;
                Frame.HasShadow = true;
            }
            else
            {
                NegativeLabel.HorizontalOptions = LayoutOptions.Center;
                PositiveLabel.HorizontalOptions = LayoutOptions.Center;

                NegativeLabel.Margin = new Thickness(0, cornerSpacing, 0, cornerSpacing);
                PositiveLabel.Margin = new Thickness(0, cornerSpacing, 0, cornerSpacing);

                TitleLabel.HorizontalTextAlignment = TextAlignment.Center;

                Frame.CornerRadius = 10;
                Frame.HasShadow = false;
            }
            base.Content = Frame;

            Styles.RegisterStylable(this);

        }

        /// <summary>
        /// Veto hooks: an override that returns true keeps the dialog open and leaves its task
        /// pending.
        /// </summary>
        protected virtual bool ReturningCanceledResult() => false;
        protected virtual bool ReturningPositiveResult() => false;
        protected virtual bool ReturningNegativeResult() => false;

        /// <summary>
        /// CurrentDialog is cleared again here because, if the cancel hook vetoes, Closing never
        /// runs.
        /// </summary>
        public static void CancelCurrentDialog()
        {
            if (CurrentDialog is null)
            {
                return;
            }

            CurrentDialog.ReturnCanceledResult();
            CurrentDialog = null;
        }
        protected virtual void Closed() => IsVisible = false;
        protected virtual void Closing() => CurrentDialog = null;

        protected void ReturnCanceledResult()
        {
            if (ReturningCanceledResult()) return;

            Closing();
            IsVisible = false;
            Closed();

            var source = _completedTaskSource;
            source?.TrySetResult(new Result
            {
                IsCanceled = true,
                IsPositive = false
            });

            // A continuation of the awaited task may run inline and start a new Show, which stores
            // a fresh source; the comparison keeps that new source from being wiped.
            if (source == _completedTaskSource)
                _completedTaskSource = null;
        }
        protected void ReturnNegativeResult()
        {
            if (ReturningNegativeResult()) return;

            Closing();
            IsVisible = false;
            Closed();

            var source = _completedTaskSource;
            source?.TrySetResult(new Result
            {
                IsPositive = false
            });

            if (source == _completedTaskSource)
                _completedTaskSource = null;
        }
        protected void ReturnPositiveResult()
        {
            if (ReturningPositiveResult()) return;

            // The value is read only after the veto hook passes and before Closing runs.
            var value = GetValue();

            Closing();
            IsVisible = false;
            Closed();

            var source = _completedTaskSource;
            source?.TrySetResult(new Result
            {
                IsPositive = true,
                Value = value
            });

            if (source == _completedTaskSource)
                _completedTaskSource = null;
        }
        
        protected virtual void Opened() => IsVisible = true;
        protected virtual void Opening() => CurrentDialog = this;

        protected Task<Result> Show(string title, string negative) => Show(title, negative, null);

        /// <summary>
        /// Any dialog already open is cancelled before this one claims CurrentDialog, so its caller
        /// gets a cancelled Result rather than waiting, unless that dialog's cancel hook vetoes.
        /// </summary>
        protected Task<Result> Show(string title, string negative, string positive)
        {
            CancelCurrentDialog();
            Opening();

            TitleLabel.Text = title ?? "";
            NegativeLabel.Text = negative ?? "";
            PositiveLabel.Text = positive ?? "";

            // A blank or whitespace-only text hides its element; null texts become empty strings.
            TitleLabel.IsVisible = !string.IsNullOrWhiteSpace(title);

            var showingNegative = !string.IsNullOrWhiteSpace(negative);
            var showingPositive = !string.IsNullOrWhiteSpace(positive);
            NegativeLabelContainer.IsVisible = showingNegative;
            PositiveLabelContainer.IsVisible = showingPositive;

            // The columns follow the visible buttons: two buttons share two equal star columns and
            // a lone button spans one; with neither button, the grid stays empty.
            _buttonGrid.Children.Clear();
            if (showingNegative && showingPositive)
            {
                _buttonGrid.ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star, GridLength.Star);
                _buttonGrid.GridAddRow(0, NegativeLabelContainer, PositiveLabelContainer);
            }
            else if (showingNegative)
            {
                _buttonGrid.ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star);
                _buttonGrid.GridAddRow(0, NegativeLabelContainer);
            }
            else if (showingPositive)
            {
                _buttonGrid.ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star);
                _buttonGrid.GridAddRow(0, PositiveLabelContainer);
            }
            
            // Created after layout and before Opened, so the task already exists when the dialog
            // becomes visible and tappable.
            _completedTaskSource = new TaskCompletionSource<Result>();

            Opened();
            return _completedTaskSource.Task;
        }

        /// <summary>
        /// The black background at 0.5 alpha dims the page behind the card. On iOS with visible
        /// buttons, the grid gets a faint dark colour that shows through its 1-unit top padding and
        /// column spacing as lines between the themed button containers; elsewhere the grid stays
        /// transparent.
        /// </summary>
        public virtual void RefreshStyles(Styles.Theme theme)
        {
            BackgroundColor = new Color(0, 0, 0, 0.5f);

            TitleLabel.TextColor = theme.TextColor;
            NegativeLabel.TextColor = theme.TextColor;
            PositiveLabel.TextColor = theme.TextColor;

            NegativeLabelContainer.BackgroundColor = theme.BackgroundColor;
            PositiveLabelContainer.BackgroundColor = theme.BackgroundColor;

            RootContentView.BackgroundColor = theme.BackgroundColor;
            _buttonGrid.BackgroundColor =
                (NegativeLabelContainer.IsVisible || PositiveLabelContainer.IsVisible) &&
                DeviceInfo.Platform == DevicePlatform.iOS
                    ? new Color(0, 0, 0, 0.2f)
                    : Colors.Transparent;
        }
    }
}
