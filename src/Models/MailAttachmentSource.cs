/*
 * Describes where an attachment's content comes from: a file path, a stream or a ready MIME part.
 * Each source has its own subclass, and each subclass rejects null. Implicit conversions let
 * callers put a string, Stream or MimePart straight into an attachment dictionary.
 */
using MimeKit;

namespace Application.Common.Models;

public abstract class MailAttachmentSource
{
    /// <summary>
    /// Protected, so instances are only created through the subclasses, which consumers tell apart
    /// by type checks.
    /// </summary>
    protected MailAttachmentSource()
    {
    }

    public static implicit operator MailAttachmentSource(string filePath)
    {
        return new FilePathSource(filePath);
    }

    public static implicit operator MailAttachmentSource(Stream stream)
    {
        return new StreamSource(stream);
    }

    public static implicit operator MailAttachmentSource(MimePart mimePart)
    {
        return new MimePartSource(mimePart);
    }
}

public class FilePathSource : MailAttachmentSource
{
    public FilePathSource(string filePath)
    {
        FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
    }
    public string FilePath { get; }
}

public class StreamSource : MailAttachmentSource
{
    public StreamSource(Stream stream)
    {
        Stream = stream ?? throw new ArgumentNullException(nameof(stream));
    }

    public Stream Stream { get; }
}

public class MimePartSource : MailAttachmentSource
{
    public MimePartSource(MimePart mimePart)
    {
        MimePart = mimePart ?? throw new ArgumentNullException(nameof(mimePart));
    }
    public MimePart MimePart { get; }
}
