/*
 * Lets the user edit the theme, developer-mode and scanner-disabled preferences in a modal form.
 * Show copies the current Preferences values into a pending theme name and two check boxes.
 * Tapping the theme value picks a new name from a choice dialog without saving it. Save writes all
 * three pending values back to Preferences and ends the form with IsCancelled false. Cancel ends
 * it with IsCancelled true and writes nothing.
 */
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Dialogs;
using LansaVo.Forms;

namespace LansaVo.Modals
{
    public class PreferencesModal : ModalForm<ModalFormResult>, Interfaces.IStyleable
    {
        /// <summary>
        /// Pending theme choice; it reaches Preferences only when Save is tapped.
        /// </summary>
        string _themeName;
        Components.BoxedLabel _themeBoxedLabel;
        Components.CheckBox _developerModeCheckBox;
        Components.CheckBox _scannerDisabledCheckBox;

        public PreferencesModal()
        {
            // form layout
            Title = "Preferences";

            var actionBar = new Components.HorizontalTwoLabelActionBar()
            {
                VerticalOptions = LayoutOptions.End,
                LeftTapped = HandleActionBarLeftTapped,
                RightTapped = HandleActionBarRightTapped,
            };

            actionBar.UpdateLabels("Cancel", "Save");

            ActionBar = actionBar;

            var content = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 10,
                            Margin = 10,

                            Children =
                            {
                                new Components.BoxedLabel { Label = { Text = "Theme" } },
                                (_themeBoxedLabel = new Components.BoxedLabel()),

                                CheckBoxRow("Developer Mode", _developerModeCheckBox = new Components.CheckBox()),
                                CheckBoxRow("Scanner Disabled", _scannerDisabledCheckBox = new Components.CheckBox()),
                            }
                        },

                        ActionBar,
                        }
            };

            // Only the theme value label opens the choice dialog; its "Theme" heading label has no
            // tap handler.
            _themeBoxedLabel.GestureRecognizers.OnTap(HandleThemeBoxedLabelTapped);

            // content
            Content = content;

            // styles
            Styles.RegisterStylable(this);
            Styles.RefreshStyles(this);
        }

        /// <summary>
        /// Builds a horizontal row with the check box first and its caption label second, and hands
        /// the label to the check box's AddToggler.
        /// </summary>
        static View CheckBoxRow(string text, Components.CheckBox checkBox)
        {
            var boxedLabel = new Components.BoxedLabel { Label = { Text = text } };
            checkBox.AddToggler(boxedLabel);

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children = { checkBox, boxedLabel }
            };
        }

        async void HandleThemeBoxedLabelTapped()
        {
            // There is one choice per theme, in Styles.Themes order; the dialog is single-select
            // with no sorting, no filter and AcceptText null.
            var choices = Styles.Themes.Select(theme => new ChoiceListDialogChoice(theme.Name)).ToList();
            var result = await App.DisplayChoiceListDialog(choices, new ChoiceListDialogShowOptions("Theme", "Cancel") { AcceptText = null, IsMultiSelect = false, IsSorted = false, ShowFilter = false });
            // A null result, or one with nothing selected, keeps the previous theme. Picking, say,
            // "Dark" sets both the pending name and the label to "Dark" but does not save it.
            var themeChoice = result?.FirstOrDefault(i => i.Selected);

            if (themeChoice == null) return;

            _themeName = themeChoice.Text;
            _themeBoxedLabel.Label.Text = _themeName;
        }

        void HandleActionBarLeftTapped(object sender, EventArgs e)
        {
            Done(new ModalFormResult()
            {
                IsCancelled = true,
            });
        }

        void HandleActionBarRightTapped(object sender, EventArgs e)
        {
            // All three pending values are written even if unchanged; a theme never picked keeps
            // the name Show read.
            Preferences.ThemeName = _themeName;
            Preferences.IsDeveloperMode = _developerModeCheckBox.IsToggled;
            Preferences.IsScannerDisabled = _scannerDisabledCheckBox.IsToggled;

            Done(new ModalFormResult()
            {
                IsCancelled = false,
            });
        }

        /// <summary>
        /// Only the background colour follows the theme.
        /// </summary>
        public void RefreshStyles(Styles.Theme theme)
        {
            this.BackgroundColor = theme.BackgroundColor;
        }

        public override async Task Show()
        {
            // The controls are reloaded from Preferences on every Show, so edits left by an
            // earlier cancelled visit are discarded.
            _themeName = Preferences.ThemeName;
            _themeBoxedLabel.Label.Text = _themeName;
            _developerModeCheckBox.IsToggled = Preferences.IsDeveloperMode;
            _scannerDisabledCheckBox.IsToggled = Preferences.IsScannerDisabled;
        }
    }
}
