namespace LansaVo.Components {
    /// <summary>
    /// Describes the behavior mode of Lines depending on the length of the children
    /// </summary>
    public enum LinesMode {
        Auto,
        Default,
        Fixed,
    }
}
