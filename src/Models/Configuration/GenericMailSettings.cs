using System.ComponentModel.DataAnnotations;
using MailKit.Security;

namespace Application.Common.Models.Configuration;

/// <summary>
/// Mail settings bound from the "MailSettings" section. SMTP values sit in its nested Smtp section.
/// </summary>
public class GenericMailSettings
{
    public const string ConfigurationKey = "MailSettings";

    /// <summary>
    /// Extensions without leading dots. This is the default when configuration supplies no list.
    /// </summary>
    internal const string StaticAttachmentFileTypes = "jpg,jpeg,png,gif,doc,docx,pdf,txt,xls,xlsx";

    /// <summary>
    /// Path in format /mailtemplates/template.html to use when sending emails.
    /// </summary>
    public string TemplatePath { get; set; }

    /// <summary>
    /// Number of seconds between form page display time and form submission time. Used to check if the form was filled out in a human-like way.
    /// </summary>
    [Range(0, long.MaxValue)]
    public long SubmissionDelay { get; set; }

    /// <summary>
    /// Split once at construction, giving entries like "pdf" and "docx".
    /// </summary>
    public string[] AttachmentFileTypes { get; set; } = StaticAttachmentFileTypes.Split(',');

    /// <summary>
    /// Maximum file size per attachment in bytes.
    /// </summary>
    public int AttachmentMaxBytes { get; set; } = 9 * 1024 * 1024; // = 9 MB

    /// <summary>
    /// Initialised so Smtp is never null when the section is missing.
    /// </summary>
    public GenericMailSettingsSmtp Smtp { get; set; } = new();
}

public class GenericMailSettingsSmtp
{
    /// <summary>
    /// Same path as the Smtp property of GenericMailSettings, so binding either way reads the same
    /// values.
    /// </summary>
    public const string ConfigurationKey = "MailSettings:Smtp";

    [Required] public string From { get; set; }

    [Required] public string Host { get; set; }

    public int Port { get; set; } = 587;

    [Required] public string Username { get; set; }

    [Required] public string Password { get; set; }

    /// <summary>
    /// With Auto, MailKit picks SSL-on-connect or STARTTLS based on the port.
    /// </summary>
    public SecureSocketOptions SecureSocketOptions { get; set; } = SecureSocketOptions.Auto;
}
