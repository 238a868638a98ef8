// Stand-in for Umbraco CMS (Umbraco.Cms.Infrastructure): the schema attributes that
// Create.Table<T>() reads beside NPoco's TableName and Column.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class PrimaryKeyColumnAttribute : Attribute
{
    public bool AutoIncrement { get; set; } = true;
    public int IdentitySeed { get; set; } = 1;
}

public enum NullSettings
{
    Null,
    NotNull
}

[AttributeUsage(AttributeTargets.Property)]
public class NullSettingAttribute : Attribute
{
    public NullSettings NullSetting { get; set; }
}

public enum SpecialDbTypes
{
    NTEXT,
    NVARCHARMAX
}

[AttributeUsage(AttributeTargets.Property)]
public class SpecialDbTypeAttribute : Attribute
{
    public SpecialDbTypeAttribute(SpecialDbTypes databaseType) => DatabaseType = databaseType;

    public SpecialDbTypes DatabaseType { get; }
}
