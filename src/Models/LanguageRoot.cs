/*
 * Plain data holder for a language root's name, short name, URL and culture.
 */
namespace Application.Common.Models;

public class LanguageRoot
{
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? Url { get; set; }
    public string? Culture { get; set; }

    public LanguageRoot()
    {
    }
}
