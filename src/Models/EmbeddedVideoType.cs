/*
 * Video providers the embed helpers detect, with Unknown for unmatched URLs.
 */
namespace Application.Common.Models
{
    public enum EmbeddedVideoType
    {
        YouTube,
        Vimeo,
        Unknown
    }
}
