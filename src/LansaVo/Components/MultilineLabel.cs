namespace LansaVo.Components {
    /// <summary>
    /// A Label that shows at most Lines lines when LinesMode is Fixed, else as many as its text needs
    /// </summary>
    public class MultilineLabel : Label {
        private int _lines;
        private LinesMode _linesMode = LinesMode.Default;

        public int Lines {
            get => _lines;
            set {
                _lines = value;
                Update();
            }
        }

        public LinesMode LinesMode {
            get => _linesMode;
            set {
                _linesMode = value;
                Update();
            }
        }

        private void Update() {
            MaxLines = _linesMode == LinesMode.Fixed && _lines > 0 ? _lines : -1;
        }
    }
}
