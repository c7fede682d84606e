/*
 * Names the font family of the FontAwesome icon font.
 */
namespace LansaVo.IconFonts.Meta
{
        public static class FontAwesome
        {
            public static string FontFamily => "FontAwesome";
        }
}
