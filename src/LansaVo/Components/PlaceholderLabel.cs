using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LansaVo.Components; 

/// <summary>
/// Shows PlaceholderText in PlaceholderTextColor while Text is null or empty, otherwise Text in
/// TextColor; Text and TextColor hide the base members.
/// </summary>
public class PlaceholderLabel : Label {
	private Color _placeholderTextColor;
	public Color PlaceholderTextColor {
		get => _placeholderTextColor;
		set {
			_placeholderTextColor = value;
			UpdateActualText();
		}
	}

	private Color _textColor;
	public Color TextColor {
		get => _textColor;
		set {
			_textColor = value;
			UpdateActualText();
		}
	}

	private string _placeholderText = "";
	public string PlaceholderText {
		get => _placeholderText;
		set {
			_placeholderText = value;
			UpdateActualText();
		}
	}

	private string _text = "";
	public string Text {
		get => _text;
		set {
			_text = value;
			UpdateActualText();
		}
	}

	/// <summary>
	/// Every setter funnels here, so base Text and TextColor always match the latest values.
	/// </summary>
	private void UpdateActualText() {
		if(string.IsNullOrEmpty(_text)) {
			base.TextColor = _placeholderTextColor;
			base.Text = _placeholderText;
		} else {
			base.TextColor = _textColor;
			base.Text = _text;
		}
	}

	public PlaceholderLabel() {
		//  Default to black
		TextColor = Microsoft.Maui.Graphics.Colors.Black;
		//  The placeholder text color is null by default to allow the control's render to set it's own native placeholder text color level
		_placeholderTextColor = null;
	}
}
