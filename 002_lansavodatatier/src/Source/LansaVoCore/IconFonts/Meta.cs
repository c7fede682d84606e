namespace LansaVo.IconFonts
{
    public static class Meta
    {
        public static class FontAwesome
        {
            public static string FontFamily => "FontAwesome";
        }
    }
}
