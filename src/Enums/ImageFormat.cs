/*
 * Lists image output formats, with Default first as the zero value.
 */
namespace Application.Common.Enums
{
    public enum ImageFormat
    {
        Default,
        Src,
        Jpg,
        Jpeg,
        Bmp,
        Gif,
        Png,
        Png8,
        Tif,
        Tiff,
        Webp
    }
}
