/*
 * Tests the static helpers for file names and paths, form timestamps, initials, XML and JSON
 * parsing, mail templates and addresses, Examine search terms, and the Pager model, each by fixed
 * inputs and expected outputs.
 */
using Application.Common.Extensions;
using Application.Common.Helpers;
using Application.Common.Models;
using Examine.Search;

namespace Application.Common.Tests;

public class UtilsTests
{
    [Fact]
    public void File_names_and_paths_lose_or_replace_invalid_characters()
    {
        // The slash and the NUL character are dropped from file names; replacing puts one '_' per
        // character, so "//" becomes "__".
        Assert.Equal("abc.txt", FileUtils.RemoveInvalidFileNameChars("a/b\0c.txt"));
        Assert.Equal("a__b.txt", FileUtils.ReplaceInvalidFileNameChars("a//b.txt", '_'));
        // Paths keep their slashes and lose only the NUL character.
        Assert.Equal("/tmp/ab", FileUtils.RemoveInvalidPathChars("/tmp/a\0b"));
        Assert.Equal("/tmp/a_b", FileUtils.ReplaceInvalidPathChars("/tmp/a\0b", '_'));
        // Whitespace-only input yields an empty name.
        Assert.Equal("", FileUtils.RemoveInvalidFileNameChars(" "));
    }

    [Fact]
    public void A_form_timestamp_passes_only_once_the_delay_in_seconds_is_over()
    {
        // Builds a timestamp in the yyyyMMddHHmmss form the helper reads, the given number of
        // seconds in the past.
        string SecondsAgo(int seconds) => DateTime.Now.AddSeconds(-seconds).ToString("yyyyMMddHHmmss");

        // With a 150-second delay a 600-second-old stamp passes, while a 120-second-old or freshly
        // made one is still too recent.
        Assert.True(FormUtils.IsValidFormTimestamp(SecondsAgo(600), 150));
        Assert.False(FormUtils.IsValidFormTimestamp(SecondsAgo(120), 150));
        Assert.False(FormUtils.IsValidFormTimestamp(FormUtils.GetCurrentFormTimestamp(), 5));
        // A stamp in another format, or with an impossible month and time, is refused instead of
        // throwing.
        Assert.False(FormUtils.IsValidFormTimestamp("2026-01-01 10:00", 5));
        Assert.False(FormUtils.IsValidFormTimestamp("20261399999999", 5));
    }

    [Fact]
    public void Initials_keep_letters_each_followed_by_a_dot()
    {
        // Letters are upper-cased, the given dots and spaces are dropped and each letter gets one
        // dot; digits alone leave a single dot, and whitespace comes back unchanged.
        Assert.Equal("J.R.R.", FormUtils.FormatInitials("j. r. r"));
        Assert.Equal(".", FormUtils.FormatInitials("12"));
        Assert.Equal(" ", FormUtils.FormatInitials(" "));
    }

    public class Person
    {
        public string? Name { get; set; }
    }

    [Fact]
    public void Xml_is_parsed_into_a_class_and_json_is_camel_case()
    {
        // Whitespace before the XML declaration is accepted.
        Assert.Equal("Jane", ParseUtils.ParseXml<Person>("\n  <?xml version=\"1.0\"?><Person><Name>Jane</Name></Person>").Name);
        // Property names are written in camel case.
        Assert.Equal("{\"firstName\":\"Jane\"}", ParseUtils.SerializeToJsonString(new { FirstName = "Jane" }));
    }

    [Fact]
    public void Mail_placeholders_are_filled_raw_or_encoded_and_links_made_absolute()
    {
        var variables = new Dictionary<string, string> { ["name"] = "<Jane>" };

        // Unknown placeholders are left in place; raw mode inserts the value unescaped, isRaw
        // false HTML-encodes it, and a null template gives null.
        Assert.Equal("Hi <Jane> {{other}}", MailUtils.ReplacePlaceholders("Hi {{name}} {{other}}", variables));
        Assert.Equal("Hi &lt;Jane&gt;", MailUtils.ReplacePlaceholders("Hi {{name}}", variables, isRaw: false));
        Assert.Null(MailUtils.ReplacePlaceholders(null!, variables));
        // Root-relative src and href values get the base URL in front, while links that are
        // already absolute stay as they are.
        Assert.Equal("<img src=\"https://site/a.png\"><a href=\"https://site/b\">b</a><a href=\"https://other/c\">c</a>",
            MailUtils.AddAbsolutePaths("<img src=\"/a.png\"><a href=\"/b\">b</a><a href=\"https://other/c\">c</a>", "https://site"));
    }

    [Fact]
    public void Mail_addresses_need_a_domain_and_keep_to_the_length_limits()
    {
        Assert.True(MailUtils.IsValidEmailAddress("jane@example.com"));
        Assert.False(MailUtils.IsValidEmailAddress("jane"));
        // The local part may hold 64 characters but not 65, and a domain of 254 characters is
        // refused.
        Assert.True(MailUtils.IsValidEmailAddress(new string('a', 64) + "@example.com"));
        Assert.False(MailUtils.IsValidEmailAddress(new string('a', 65) + "@example.com"));
        Assert.False(MailUtils.IsValidEmailAddress("a@" + new string('b', 250) + ".com"));
        // A display-name form splits into name and address; whitespace fails and leaves the out
        // value null.
        Assert.True(MailUtils.TryParseMailboxAddress("Jane <jane@example.com>", out var mailbox));
        Assert.Equal(("Jane", "jane@example.com"), (mailbox.Name, mailbox.Address));
        Assert.False(MailUtils.TryParseMailboxAddress(" ", out mailbox));
        Assert.Null(mailbox);
    }

    [Fact]
    public void Examine_terms_are_made_fuzzy_or_boosted()
    {
        // Each term is wrapped with its Examineness, Boost stores its level as a float, and a null
        // array gives null from both.
        var fuzzy = new[] { "news" }.Fuzzy().Single();
        var boosted = new[] { "news" }.Boost(2).Single();

        Assert.Equal((Examineness.Fuzzy, "news"), (fuzzy.Examineness, fuzzy.Value));
        Assert.Equal((Examineness.Boosted, "news", 2f), (boosted.Examineness, boosted.Value, boosted.Level));
        Assert.Null(((string[])null!).Fuzzy());
        Assert.Null(((string[])null!).Boost(2));
    }

    [Fact]
    public void The_pager_counts_pages_and_items_to_skip()
    {
        // 25 items at 10 per page make 3 pages; page 3 skips (3 − 1) × 10 = 20 items and page 1
        // skips none.
        var last = new Pager(25, 10, 3);
        var first = new Pager(25, 10, 1);

        Assert.Equal((3, false, true, 20), (last.PageCount, last.IsFirstPage, last.IsLastPage, last.SkipItems));
        Assert.Equal((3, true, false, 0), (first.PageCount, first.IsFirstPage, first.IsLastPage, first.SkipItems));
    }
}
