/*
 * One choice in a list dialog. Text and Selected raise PropertyChanged only when the value
 * actually changes, so bound views refresh without redundant events. Data, GroupName and
 * PreviousSelected are plain properties that raise no notifications.
 */
using System.ComponentModel;

namespace LansaVo.Dialogs;

public class ChoiceListDialogChoice : INotifyPropertyChanged {
	private string _text;
	private bool _selected;

	public event PropertyChangedEventHandler PropertyChanged;

	public object Data { get; set; }
	public string GroupName { get; set; }
	public bool? PreviousSelected { get; set; }

	public ChoiceListDialogChoice() {
	}

	/// <summary>
	/// Sets the field directly, so no PropertyChanged event fires during construction.
	/// </summary>
	public ChoiceListDialogChoice(string text) {
		_text = text;
	}

	public string Text {
		get => _text;
		set {
			if (_text == value) {
				return;
			}
			_text = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
		}
	}

	public bool Selected {
		get => _selected;
		set {
			if (_selected == value) {
				return;
			}
			_selected = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
		}
	}
}
