/*
 * Holds mail settings bound from the Application:Mail section. By default ten attachment types are
 * allowed, with 9437184 bytes (9 × 1024 × 1024, or 9 MB) per attachment, unless configuration
 * overrides them.
 */
namespace Application.Common.Models.Configuration;

public class MailSettings
{
    public const string ConfigurationKey = "Application:Mail";
    internal const string StaticAttachmentFileTypes = "jpg,jpeg,png,gif,doc,docx,pdf,txt,xls,xlsx";
    public string? TemplatePath { get; set; }
    public string[] AttachmentFileTypes { get; set; } = StaticAttachmentFileTypes.Split(',');
    public int AttachmentMaxBytes { get; set; } = 9437184;
    public long SubmissionDelay { get; set; }
}
