namespace EZPhotos.Platforms.Android;

// EXIF orientation tag values (0 when the tag is missing)
public enum ImageOrientation
{
    /// <summary>
    /// Values equal the EXIF numbers, so a tag string like "6" parses directly.
    /// </summary>
    Undefined = 0,
    Normal = 1,
    FlipHorizontal = 2,
    Rotate180 = 3,
    FlipVertical = 4,
    Transpose = 5,
    Rotate90 = 6,
    Transverse = 7,
    Rotate270 = 8
}
