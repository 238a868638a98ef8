/*
 * Turns arrays of search terms into Examine values, marking each term as fuzzy or boosting it by
 * the given factor; a null array stays null.
 */
using Examine;
using Examine.Search;

namespace Application.Common.Extensions
{
    public static class ExamineExtensions
    {
        public static IExamineValue[] Fuzzy(this string[] terms) => terms?.Select(x => x.Fuzzy()).ToArray();
        public static IExamineValue[] Boost(this string[] terms, float boost) => terms?.Select(x => x.Boost(boost)).ToArray();
    }
}
