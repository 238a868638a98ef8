/*
 * Checks the string and HTML helpers against fixed inputs: case-sensitive and case-insensitive
 * containment, entity encoding, first-letter casing, bounds-tolerant substrings, line-break
 * replacement, tag stripping, SVG icon markup and number formatting that ignores the current
 * culture.
 */
using System.Globalization;
using Application.Common.Extensions;
using Application.Common.Helpers;
using Umbraco.Cms.Core.Strings;

namespace Application.Common.Tests;

public class StringAndHtmlTests
{
    [Fact]
    public void String_helpers_follow_their_rules()
    {
        Assert.False(StringExtensions.Contains("Hello", "hello"));
        Assert.True(StringExtensions.Contains("Hello", "hello", StringComparison.OrdinalIgnoreCase));
        // Typographic quotes and the curly apostrophe become plain ones, while the existing tag
        // and the already encoded ampersand stay as they are.
        Assert.Equal("&euro; &Eacute;t&eacute; &quot;x&quot; it's <b>&amp;", "€ Été “x” it’s <b>&amp;".HtmlEncodeString());
        Assert.Equal("Émile", "émile".UpperCaseFirst());
        // Whitespace-only input gives an empty string rather than the input back.
        Assert.Equal("", "  ".UpperCaseFirst());
        Assert.Equal("hello", "hello".SafeSubstring(0, 10));
        // A length past the end is clamped: start 3 of "hello" leaves only "lo".
        Assert.Equal("lo", "hello".SafeSubstring(3, 10));
        // A start equal to the length, and a null string, both give an empty string instead of
        // throwing.
        Assert.Equal("", "hello".SafeSubstring(5, 1));
        Assert.Equal("", ((string)null!).SafeSubstring(0, 1));
    }

    [Fact]
    public void Line_breaks_real_and_literal_are_replaced_once_each()
    {
        // "\r\n" counts as one break, so it yields one tag and not two.
        Assert.Equal("a<br />b<br />c<br />d", "a\r\nb\nc\rd".ReplaceLineBreaks());
        // The verbatim string holds literal backslash sequences, and these are replaced as well.
        Assert.Equal("a, b, c, d", @"a\r\nb\nc\rd".ReplaceLineBreaks(", "));
        Assert.Equal(" ", " ".ReplaceLineBreaks());
    }

    [Fact]
    public void Html_strings_have_a_value_strip_their_tags_and_svg_icons_name_the_sprite()
    {
        Assert.True(new HtmlEncodedString("<p>x</p>").HasValue());
        Assert.True(new HtmlEncodedString(" ").HasNoValue());
        Assert.Equal("Hello world", new HtmlEncodedString("<p class=\"a\nb\">Hello <b>world</b></p>").StripHtml().ToHtmlString());
        Assert.Equal("", ((IHtmlEncodedString)null!).StripHtml().ToHtmlString());
        Assert.Equal("<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"svg-icon icon-mail big\" aria-hidden=\"true\"><use xlink:href=\"/icons/symbol-defs.svg#icon-mail\"></use></svg>",
            SvgUtils.GetIconHtml("mail", "icon-", "big").ToHtmlString());
    }

    [Fact]
    public void Numbers_are_written_in_the_invariant_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Dutch formatting uses a comma as the decimal separator, so any culture-sensitive output
        // would fail the assertions below; the finally block puts the previous culture back for
        // later tests.
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            // The default format keeps five decimals: 3.14159265 is cut to 3.14159.
            Assert.Equal("3.14159", 3.14159265m.ToHtmlString());
            Assert.Equal("2.00000", ((double?)2).ToHtmlString());
            Assert.Equal("0.5", 0.5f.ToHtmlString("0.##"));
            Assert.Equal("n/a", ((decimal?)null).ToHtmlString(defaultValue: "n/a"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
