/*
 * Cache settings bound from configuration; a duration of zero or less disables caching.
 */
namespace Application.Common.Models.Configuration;

public class CacheSettings
{
    public const string ConfigurationKey = "Application:Cache";
    public int DurationInSeconds { get; set; } = 60;
    public bool IsEnabled => DurationInSeconds > 0;
}
