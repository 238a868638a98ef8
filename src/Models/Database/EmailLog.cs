/*
 * NPoco row for the _EmailLog table. Because of ExplicitColumns, only properties with a Column
 * attribute are mapped, and id is an auto-increment integer key.
 */
using NPoco;
using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

namespace Application.Common.Models.Database;

[TableName("_EmailLog")]
[PrimaryKey("id", AutoIncrement = true)]
[ExplicitColumns]
public class EmailLog
{
    [Column("id")]
    [PrimaryKeyColumn(AutoIncrement = true)]
    public int Id { get; set; }

    [Column("type")]
    public string? Type { get; set; }

    [Column("url")]
    public string? Url { get; set; }

    [Column("from")]
    public string From { get; set; }

    [Column("fromName")]
    public string FromName { get; set; }

    [Column("to")]
    public string To { get; set; }

    [Column("cc")]
    public string? Cc { get; set; }

    [Column("bcc")]
    public string? Bcc { get; set; }

    [Column("subject")]
    public string Subject { get; set; }

    [Column("message")]
    [SpecialDbType(SpecialDbTypes.NTEXT)]
    public string Message { get; set; }

    [Column("created")]
    public DateTime Created { get; } = DateTime.Now;
}
