/*
 * Sequence helpers: a null-safe non-empty check, and a pairing of each element with its zero-based
 * position.
 */
namespace Application.Common.Extensions;

public static class EnumerableExtensions
{
    public static bool HasValue<T>(this IEnumerable<T> content)
    {
        return content is not null && content.Any();
    }
    
    public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> source)
    {
        return source
            .Select((item, index) => ( item, index ));
    }
}
