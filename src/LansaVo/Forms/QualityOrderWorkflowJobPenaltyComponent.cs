/*
 * Shows and edits the final commission of one quality order workflow job: read-only suggested,
 * requested and payout amounts, editable approved and penalty amounts, a completion check box and
 * notes. UpdateJob copies a job into the controls and keeps it as the baseline. Edits to the
 * approved or penalty entries recompute the payout display at once. Update compares the form with
 * that baseline and passes only the changed fields to the Update callback, while Reset reloads the
 * baseline after confirmation. The component never writes to the job itself, so new values show
 * only after UpdateJob is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVo.Components;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using LansaVo.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CheckBox = LansaVo.Components.CheckBox;

namespace LansaVo.Forms;

public class QualityOrderWorkflowJobPenaltyComponent : ContentView, IStyleable
{
    /// <summary>
    /// Baseline job for change detection and Reset; it is also read by RefreshStyles, so it must be
    /// set before styles are refreshed.
    /// </summary>
    QualityOrderWorkflowJob _qualityOrderWorkflowJob;

    Grid _buttonGrid;
    Grid _grid;

    Field<AutoHeightEditor> _notesField;

    BoxedLabel _resetBoxedLabel;
    BoxedLabel _updateBoxedLabel;

    Field<BoxedLabel> _payoutField;
    Field<BoxedLabel> _requestedField;
    Field<BoxedLabel> _suggestedField;
    Field<ExtendedEntry> _approvedField;
    Field<ExtendedEntry> _penaltyField;
    Field<CheckBox> _completeField;

    /// <summary>
    /// Four-unit-wide strip to the left of the grid, green when the job's finalCommissionUpdated
    /// flag is set and red otherwise.
    /// </summary>
    ContentView _isUpdatedBar;

    public Action<Element> ScrollToNotes;
    /// <summary>
    /// Receives one entry per changed field, holding the field name, the job's current value and
    /// the value taken from the form.
    /// </summary>
    public Action<List<UpdateFieldData>> Update;

    public QualityOrderWorkflowJobPenaltyComponent(QualityOrderWorkflowJob qualityOrderWorkflowJob)
    {
        var isLargeDevice = Utils.IsLargeDevice();

        _isUpdatedBar = new ContentView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            MinimumWidthRequest = 4,
            WidthRequest = 4
        };

        // Large devices use 6 columns and 4 rows; others use 3 columns and 6 rows, so penalty,
        // payout and notes wrap onto later rows.
        _grid = new Grid
        {
            Padding = 10,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions = isLargeDevice ? ViewUtils.ColumnDefinitions(6, GridLength.Star) : ViewUtils.ColumnDefinitions(3, GridLength.Star),
            RowDefinitions = isLargeDevice ? ViewUtils.RowDefinitions(4, GridLength.Auto) : ViewUtils.RowDefinitions(6, GridLength.Auto),
        };

        int column = 0;
        int row = 0;

        // Each positioned field takes two cells in one column, at rows row and row + 1.
        _suggestedField = new Field<BoxedLabel>(_grid,
            new Point(column, row),
            new Point(column, row + 1),
            "Suggested",
            null,
            new BoxedLabel());

        _requestedField = new Field<BoxedLabel>(_grid,
            new Point(column + 1, row),
            new Point(column + 1, row + 1),
            "Requested",
            null,
            new BoxedLabel());

        _approvedField = new Field<ExtendedEntry>(_grid,
            new Point(column + 2, row),
            new Point(column + 2, row + 1),
            "Approved",
            null,
            new ExtendedEntry
            {
                Keyboard = Microsoft.Maui.Keyboard.Numeric
            });

        // Typing in either amount entry reruns UpdatePayout, so the payout display tracks the text
        // without waiting for Update.
        _approvedField.EditableComponent.TextChanged += HandlePayoutValuesChanged;

        // Worked layout: on a large device penalty and payout sit at columns 3 and 4 of rows 0–1,
        // and notes start at row 2. On other devices they sit at columns 0 and 1 of rows 2–3, and
        // notes start at row 4.
        if (isLargeDevice)
        {
            column = 3;
        }
        else
        {
            row = 2;
        }

        _penaltyField = new Field<ExtendedEntry>(_grid,
            new Point(column, row),
            new Point(column, row + 1),
            "Penalty",
            null,
            new ExtendedEntry
            {
                Keyboard = Microsoft.Maui.Keyboard.Numeric
            });

        _penaltyField.EditableComponent.TextChanged += HandlePayoutValuesChanged;

        _payoutField = new Field<BoxedLabel>(_grid,
            new Point(column + 1, row),
            new Point(column + 1, row + 1),
            "Payout",
            null,
            new BoxedLabel());

        _completeField = new Field<CheckBox>(_grid,
            "Complete",
            new CheckBox());

        column = 0;
        row = row + 2;

        _notesField = new Field<AutoHeightEditor>(_grid,
            new Point(column, row),
            new Point(column, row + 1),
            "Notes:",
            null,
            new AutoHeightEditor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Enter notes here..."                
            });

        // Notes span every grid column, 6 or 3, to match the column count chosen above.
        Grid.SetColumnSpan(_notesField.HeaderComponent, isLargeDevice ? 6 : 3);
        Grid.SetColumnSpan(_notesField.EditableComponent, isLargeDevice ? 6 : 3);

        _resetBoxedLabel = new BoxedLabel 
        { 
            HorizontalOptions = LayoutOptions.FillAndExpand, 
            Label = 
            { 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                HorizontalTextAlignment = TextAlignment.Center, 
                FontAttributes = FontAttributes.Bold, 
                Text = "Reset", 
                Margin = 14 
            } 
        };

        _resetBoxedLabel.GestureRecognizers.OnTap(HandleResetBoxedLabelClicked);

        _updateBoxedLabel = new BoxedLabel 
        { 
            HorizontalOptions = LayoutOptions.FillAndExpand, 
            Label =
            { 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                HorizontalTextAlignment = TextAlignment.Center, 
                FontAttributes = FontAttributes.Bold, 
                Text = "Update", 
                Margin = 14 
            } 
        };

        _updateBoxedLabel.GestureRecognizers.OnTap(HandleUpdateBoxedLabelClicked);

        _buttonGrid = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 1,
            Margin = 0,
            Padding = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions = ViewUtils.ColumnDefinitions(GridLength.Star, GridLength.Star),
            RowDefinitions = ViewUtils.RowDefinitions(GridLength.Auto)
        };

        _buttonGrid.Add(_resetBoxedLabel, 0, 0);
        _buttonGrid.Add(_updateBoxedLabel, 1, 0);

        HorizontalOptions = LayoutOptions.FillAndExpand;

        Content = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Vertical,
            Spacing = 0,
            Children =
            {
                new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children =
                    {
                        _isUpdatedBar,
                        _grid
                    }
                },
                _buttonGrid
            }
        };

        // Runs only after every field exists, because setting the amount texts raises TextChanged,
        // which writes to the payout field.
        UpdateJob(qualityOrderWorkflowJob);

        // Comes after UpdateJob because RefreshStyles reads _qualityOrderWorkflowJob to colour the
        // status bar.
        Styles.RegisterStylable(this);
        Styles.RefreshStyles(this);
    }

    void HandlePayoutValuesChanged(object? sender, TextChangedEventArgs e)
    {
        UpdatePayout();
    }

    /// <summary>
    /// Discards all unsaved edits by reloading the stored baseline job, but only if the user
    /// answers YES.
    /// </summary>
    async void HandleResetBoxedLabelClicked()
    {
        var confirm = await App.DisplayAlert("Reset Commission Values", "Are you sure you'd like to reset the commission values?", "YES", "NO");

        if (!confirm)
        {
            return;
        }

        UpdateJob(_qualityOrderWorkflowJob);
    }

    /// <summary>
    /// Empty or whitespace amount text counts as zero. Any other text that fails to parse shows an
    /// error and stops before anything is sent.
    /// </summary>
    async void HandleUpdateBoxedLabelClicked()
    {
        long approved = 0;
        long penalty = 0;

        try
        {
            // A null Text makes double.Parse throw, and the catch then treats it as blank, giving
            // 0.
            approved = Fixed.Scale(double.Parse(_approvedField.EditableComponent.Text));
        }
        catch
        {
            if (!string.IsNullOrWhiteSpace(_approvedField.EditableComponent.Text))
            {
                await App.DisplayAlert("Error", "Please enter a valid number.", "OK");
                return;
            }
        }

        try
        {
            penalty = Fixed.Scale(double.Parse(_penaltyField.EditableComponent.Text));
        }
        catch
        {
            if (!string.IsNullOrWhiteSpace(_penaltyField.EditableComponent.Text))
            {
                await App.DisplayAlert("Error", "Please enter a valid number.", "OK");
                return;
            }
        }

        // Payout is derived, not entered. For example, approved 150 and penalty 20 send the scaled
        // value of 150 minus the scaled value of 20.
        long payout = approved - penalty;

        // A checked box stamps the current time on every Update, so a completed job reports a
        // timestamp change each time. An unchecked box sends the null timestamp marker.
        long timestamp = _completeField.EditableComponent.IsToggled ? Utils.NowMilliseconds() : Maindefs.NullTimestamp;

        string notes = _notesField.EditableComponent.Text;

        // Detect Changes
        var q = _qualityOrderWorkflowJob;
        var updates = new List<UpdateFieldData>();

        // Each field is added only when it differs from the baseline.
        if (q.finalCommissionApproved != approved) updates.Add(new UpdateFieldData("finalCommissionApproved", q.finalCommissionApproved, approved));
        if (q.finalCommissionPenalty != penalty) updates.Add(new UpdateFieldData("finalCommissionPenalty", q.finalCommissionPenalty, penalty));
        if (q.finalCommission != payout) updates.Add(new UpdateFieldData("finalCommission", q.finalCommission, payout));
        if (q.finalCommissionTimestamp != timestamp) updates.Add(new UpdateFieldData("finalCommissionTimestamp", q.finalCommissionTimestamp, timestamp));
        if (q.finalCommissionNotes != notes) updates.Add(new UpdateFieldData("finalCommissionNotes", q.finalCommissionNotes, notes));
        // A job not yet marked updated always yields this entry, so its first Update never hits
        // the "Nothing to update" path.
        if (!q.finalCommissionUpdated) updates.Add(new UpdateFieldData("finalCommissionUpdated", false, true));
        
        // Reached only when the job is already marked updated and every value equals its baseline.
        if (!updates.Any())
        {
            await App.DisplayAlert("Error", "Nothing to update", "OK");

            return;
        }

        // With no subscriber, the gathered changes are dropped silently.
        Update?.Invoke(updates);
    }

    public void RefreshStyles(Styles.Theme theme)
    {
        BackgroundColor = Colors.Transparent;

        _notesField.EditableComponent.FontSize = Styles.ContentFontSize(typeof(Label));
        _notesField.EditableComponent.BackgroundColor = Colors.Black.WithAlpha(0.1f);

        _resetBoxedLabel.BackgroundColor = theme.TableFooterColor;
        _resetBoxedLabel.Label.TextColor = theme.TextColor;
        _resetBoxedLabel.Label.FontSize = Styles.HeaderFontSize(typeof(Label));

        _updateBoxedLabel.BackgroundColor = theme.TableFooterColor;
        _updateBoxedLabel.Label.TextColor = theme.TextColor;
        _updateBoxedLabel.Label.FontSize = Styles.HeaderFontSize(typeof(Label));

        _buttonGrid.BackgroundColor = Colors.Transparent;

        // The bar colour is set again here, so a theme refresh keeps the status colour instead of
        // losing it.
        _isUpdatedBar.BackgroundColor = _qualityOrderWorkflowJob.finalCommissionUpdated ? Colors.Green : Colors.Red;
        
        _approvedField.RefreshStyles(theme);
        _completeField.RefreshStyles(theme);
        _notesField.RefreshStyles(theme);
        _payoutField.RefreshStyles(theme);
        _penaltyField.RefreshStyles(theme);
        _requestedField.RefreshStyles(theme);
        _suggestedField.RefreshStyles(theme);
    }

    /// <summary>
    /// Unlike Update, parse failures here are silent and count as zero. So approved "abc" with
    /// penalty 20 shows a negative payout of the scaled 20.
    /// </summary>
    void UpdatePayout()
    {
        long approved = 0;
        long penalty = 0;

        try
        {
            approved = Fixed.Scale(double.Parse(_approvedField.EditableComponent.Text));
        }
        catch { }

        try
        {
            penalty = Fixed.Scale(double.Parse(_penaltyField.EditableComponent.Text));
        }
        catch { }

        long payout = approved - penalty;

        // Formatted with the current locale, the same way the suggested and requested amounts are
        // shown.
        _payoutField.EditableComponent.Label.Text = Formatters.FormatMoney(Locales.GetCurrentLocaleCode(), payout);
    }

    /// <summary>
    /// Can be called again at any time with fresh data. It replaces the baseline and overwrites all
    /// user edits.
    /// </summary>
    public void UpdateJob(QualityOrderWorkflowJob qualityOrderWorkflowJob)
    {
        _qualityOrderWorkflowJob = qualityOrderWorkflowJob;

        _suggestedField.UpdateEditable(Formatters.FormatMoney(Locales.GetCurrentLocaleCode(), _qualityOrderWorkflowJob.suggestedCommission));

        _requestedField.UpdateEditable(Formatters.FormatMoney(Locales.GetCurrentLocaleCode(), _qualityOrderWorkflowJob.requestedCommission));

        // Scaled stored amounts are unscaled into plain numbers for editing;
        // HandleUpdateBoxedLabelClicked scales them back when comparing.
        _approvedField.UpdateEditable(Fixed.Unscale(_qualityOrderWorkflowJob.finalCommissionApproved).ToString());

        _penaltyField.UpdateEditable(Fixed.Unscale(_qualityOrderWorkflowJob.finalCommissionPenalty).ToString());

        // The box is checked exactly when the job has a timestamp other than the null marker.
        _completeField.UpdateEditable(_qualityOrderWorkflowJob.finalCommissionTimestamp != Maindefs.NullTimestamp);

        // The header carries the job's commissionNotes, while the editor below holds the separate
        // finalCommissionNotes that Update compares and sends.
        _notesField.UpdateHeader("Notes: " + _qualityOrderWorkflowJob.commissionNotes);

        _notesField.UpdateEditable(_qualityOrderWorkflowJob.finalCommissionNotes);
        
        _isUpdatedBar.BackgroundColor = _qualityOrderWorkflowJob.finalCommissionUpdated ? Colors.Green : Colors.Red;

        // Called explicitly because the payout must be refreshed even if the amount texts are
        // unchanged.
        UpdatePayout();
    }
}
