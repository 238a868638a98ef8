/*
 * Holds one email's sender, recipients, subject, heading and body. FromAddress puts FromName in
 * quotes before From in angle brackets, or gives From alone when either of them is blank.
 */
namespace Application.Common.Models;

public class EmailWorkflowFields
{
    public string? FromAddress => string.IsNullOrWhiteSpace(From) || string.IsNullOrWhiteSpace(FromName)
        ? From
        : $"\"{FromName}\" <{From}>";

    public string? From { get; set; }
    public string? FromName { get; set; }
    public string? To { get; set; }
    public string? ReplyTo { get; set; }
    public string? Cc { get; set; }
    public string? Bcc { get; set; }
    public string? Subject { get; set; }
    public string? Heading { get; set; }
    public string? Body { get; set; }
}
