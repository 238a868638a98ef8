/*
 * Tests the Umbraco content extensions against mocked content from TestContent: language variants
 * per culture, width and height read from umbracoWidth and umbracoHeight on plain media and on
 * MediaWithCrops, scaled heights, padding styles, and HTML-encoded alt text with per-culture
 * aliases and defaults.
 */
using Application.Common.Extensions;
using Moq;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Application.Common.Tests;

public class UmbracoExtensionsTests
{
    /// <summary>
    /// Defaults to 1600 by 900, a height ratio of 0.5625; passing null leaves that property without
    /// a value.
    /// </summary>
    private static IPublishedContent Image(int? width = 1600, int? height = 900)
        => TestContent.Create(new() { ["umbracoWidth"] = width, ["umbracoHeight"] = height });

    [Fact]
    public void Language_variants_list_each_culture_with_its_url_and_short_name()
    {
        var variants = TestContent.Create(new(), "en-US", "nl").GetLanguageVariants()
            .Select(v => $"{v.Culture} {v.TwoLetterISOLanguageName} {v.Url}");

        // The short name is taken from the culture, so "en-US" gives "en", and each URL carries
        // its own culture.
        Assert.Equal(["en-US en /en-US/page/", "nl nl /nl/page/"], variants);
    }

    [Fact]
    public void Width_height_and_ratio_come_from_plain_media_and_from_media_with_crops()
    {
        var cropped = new MediaWithCrops(Image(), Mock.Of<IPublishedValueFallback>());

        Assert.Equal((1600, 900), (Image().GetWidth(), Image().GetHeight()));
        Assert.Equal((1600, 900), (cropped.GetWidth(), cropped.GetHeight()));
        // 900 / 1600 = 0.5625.
        Assert.Equal(0.5625m, cropped.GetHeightRatio());
        // Width and height are null when missing, and the ratio is null as soon as either
        // dimension is missing.
        Assert.Equal((null, null, null), (Image(null, null).GetWidth(), Image(null, null).GetHeight(), Image(1600, null).GetHeightRatio()));
        // The ratio times 100, written with five decimals: 0.5625 gives 56.25000%.
        Assert.Equal("padding-top: 56.25000%", Image().GetPaddingTopStyle());
        Assert.Equal("none", Image(null).GetPaddingTopStyle("none"));
    }

    [Fact]
    public void Height_overloads_scale_by_width_or_ratio_and_refuse_non_positive_arguments()
    {
        // Scaled by the stored ratio: 800 × 900 / 1600 = 450, and 1000 gives 562.5, which rounds
        // to 563.
        Assert.Equal(450, Image().GetHeight(800));
        Assert.Equal(563, Image().GetHeight(1000));
        // Without a stored width the stored height is returned unchanged; the same holds for the
        // ratio overload below.
        Assert.Equal(900, Image(null).GetHeight(800));
        // The ratio overload multiplies the stored width: 1600 × 0.5 = 800.
        Assert.Equal(800, Image().GetHeight(0.5m));
        Assert.Equal(563, Image(1000).GetHeight(0.5625m));
        Assert.Equal(900, Image(null).GetHeight(0.5m));
        // An explicit width and ratio need no stored dimensions: 1000 × 0.5625 = 562.5, rounded to
        // 563.
        Assert.Equal(563, Image(null, null).GetHeight(1000, 0.5625m));
        // A zero width or a non-positive ratio throws rather than returning a height.
        Assert.Equal("Width has to be larger than zero", Assert.Throws<InvalidOperationException>(() => Image().GetHeight(0)).Message);
        Assert.Equal("Height ratio has to be larger than zero", Assert.Throws<InvalidOperationException>(() => Image().GetHeight(-1m)).Message);
        Assert.Throws<InvalidOperationException>(() => Image().GetHeight(-1, 0.5m));
        Assert.Throws<InvalidOperationException>(() => Image().GetHeight(100, 0m));
    }

    [Fact]
    public void Alt_text_is_encoded_and_read_per_culture_with_a_default()
    {
        // Per-culture values sit under aliases with the lower-cased culture appended, so "en-US"
        // reads altText_en-us.
        var image = TestContent.Create(new() { ["altText"] = "Tom & Jerry", ["altText_en-us"] = "<Cat>", ["altText_nl"] = null });

        Assert.Equal("Tom &amp; Jerry", image.GetAltText());
        Assert.Equal("none", Image().GetAltText("none"));
        Assert.Equal("&lt;Cat&gt;", image.GetAltTextByCulture("en-US"));
        // The null "nl" value counts as missing and the default is returned.
        Assert.Equal("none", image.GetAltTextByCulture("nl", "none"));
    }
}
