namespace Application.Common.Models
{
    /// <summary>
    /// One published culture of a page, used for language switch links.
    /// </summary>
    public class LanguageVariant
    {
        public string Url { get; set; }
        public string Culture { get; set; }
        public string TwoLetterISOLanguageName { get; set; }
    }
}
