/*
 * Reads culture variants and image dimensions from published Umbraco content and turns them into
 * URLs, heights, aspect ratios, CSS padding and encoded alt text. Width and height come from the
 * umbracoWidth and umbracoHeight properties, which are read through the inner content when the
 * item is media with crops. GetHeightRatio builds on both sizes, and the height overloads and the
 * padding style build on that ratio or on the width.
 */
using System.Web;
using Application.Common.Models;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace Application.Common.Extensions
{
    public static class UmbracoExtensions
    {
        /// <summary>
        /// Builds one variant per culture the content has, with that culture's URL; the language
        /// name is the part before the first hyphen, so 'en-US' gives 'en' and 'nl' stays 'nl'.
        /// </summary>
        public static IEnumerable<LanguageVariant> GetLanguageVariants(
            this IPublishedContent content)
        {
            var result = new List<LanguageVariant>();

            foreach (KeyValuePair<string, PublishedCultureInfo> culture in content.Cultures)
            {
                var languageVariant = new LanguageVariant
                {
                    Culture = culture.Key,
                    Url = content.Url(culture: culture.Key),
                    TwoLetterISOLanguageName = culture.Key.Split('-')[0]
                };
                result.Add(languageVariant);
            }

            return result;
        }

        //Get the width of images in Umbraco
        public static int? GetWidth(this IPublishedContent content)
        {
            // Stays null when the width property is missing or empty.
            int? result = null;
            //For cropped images
            if (content is MediaWithCrops media)
            {
                // Media with crops wraps the media item, so the property is read from its inner
                // content.
                if (media.Content.HasValue("umbracoWidth"))
                    result = media.Content.Value<int>("umbracoWidth");
            }
            else
            {
                //For Non-cropped images
                if (content.HasValue("umbracoWidth"))
                    result = content.Value<int>("umbracoWidth");
            }

            return result;
        }

        //Get the Height of images in Umbraco
        public static int? GetHeight(this IPublishedContent content)
        {
            int? result = null;
            //For cropped images
            if (content is MediaWithCrops media)
            {
                if (media.Content.HasValue("umbracoHeight"))
                    result = media.Content.Value<int>("umbracoHeight");
            }
            else
            {
                //For Non-cropped images
                if (content.HasValue("umbracoHeight"))
                    result = content.Value<int>("umbracoHeight");
            }

            return result;
        }

        /// <summary>
        /// Scales the content's own aspect ratio to the given width: an 800x600 image asked for
        /// width 400 has ratio 0.75 and gives height 300; without a ratio it falls back to the
        /// stored height.
        /// </summary>
        public static int? GetHeight(this IPublishedContent content, int relativeToWidth)
        {
            if (relativeToWidth <= 0)
                throw new InvalidOperationException("Width has to be larger than zero");

            decimal? ratio = content.GetHeightRatio();
            if (ratio != null)
                return (int)Math.Round(relativeToWidth * ratio.Value, MidpointRounding.AwayFromZero);
            return content.GetHeight();
        }

        /// <summary>
        /// Multiplies the stored width by the given ratio, so width 1000 and ratio 0.5625 give 563
        /// (562.5 rounded away from zero); without a width it falls back to the stored height.
        /// </summary>
        public static int? GetHeight(this IPublishedContent content, decimal heightRatio)
        {
            if (heightRatio <= 0)
                throw new InvalidOperationException("Height ratio has to be larger than zero");

            int? width = content.GetWidth();
            if (width != null)
                return (int)Math.Round(width.Value * heightRatio, MidpointRounding.AwayFromZero);
            return content.GetHeight();
        }

        /// <summary>
        /// Needs no content data: width 300 and ratio 0.5 give 150.
        /// </summary>
        public static int? GetHeight(this IPublishedContent content, int relativeToWidth, decimal heightRatio)
        {
            if (relativeToWidth <= 0)
                throw new InvalidOperationException("Width has to be larger than zero");

            if (heightRatio <= 0)
                throw new InvalidOperationException("Height ratio has to be larger than zero");

            return (int)Math.Round(relativeToWidth * heightRatio, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Height over width to six decimals, so 600/800 gives 0.75; null unless both sizes are
        /// known.
        /// </summary>
        public static decimal? GetHeightRatio(this IPublishedContent content)
        {
            var width = content.GetWidth();
            var height = content.GetHeight();
            if (width != null && height != null)
                return Math.Round((decimal)height / width.Value, 6, MidpointRounding.AwayFromZero);
            return null;
        }

        public static string GetPaddingTopStyle(this IPublishedContent content, string defaultValue = "")
        {
            var ratio = content.GetHeightRatio();
            // Turns the ratio into a percentage with at most four decimals, so a ratio of 0.5625
            // gives 'padding-top: 56.25%'.
            return ratio != null ? "padding-top: " + Math.Round(ratio.Value * 100, 4, MidpointRounding.AwayFromZero).ToHtmlString() + "%" : defaultValue;
        }

        public static string GetAltText(this IPublishedContent content, string defaultValue = "")
        {
            // Returns the altText property HTML-encoded, or the default when the property is
            // absent or empty.
            return content.HasProperty("altText") && content.HasValue("altText") ? HttpUtility.HtmlEncode(content.Value<string>("altText")) : defaultValue;
        }

        public static string GetAltTextByCulture(this IPublishedContent content, string culture, string defaultValue = "")
        {
            // Reads a per-culture property named altText_ plus the lower-cased culture, so 'nl-NL'
            // reads 'altText_nl-nl'.
            var altTextKey = $"altText_{culture.ToLower()}";
            var hasAltTextKey = content.HasProperty(altTextKey) && content.HasValue(altTextKey);
            return hasAltTextKey ? HttpUtility.HtmlEncode(content.Value<string>(altTextKey)) : defaultValue;
        }
    }
}
