/*
 * Plain data holder for one language variant's URL, culture and two-letter name.
 */
namespace Application.Common.Models;

public class LanguageVariant
{
    public string? Url { get; set; }
    public string? Culture { get; set; }
    public string? TwoLetterISOLanguageName { get; set; }
    
    public LanguageVariant()
    {
    }
}
