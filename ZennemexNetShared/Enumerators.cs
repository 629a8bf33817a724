namespace ZennemexNetShared.Enumerators;

public enum ColumnAlignment { Left, Center, Right }

public enum ColumnDataType
{
    Unknown, Bool, Decimal, Integer, Date, DateOnly, DateTime,
    DateTimeWithoutSecond, Time, TimeOnly, SmallDateTime, SmallTime
}

/// <summary>
/// Where a grid column's value lives. The Info members are the JSON columns of a model.
/// </summary>
public enum ColumnType
{
    Unknown, TableField, Custom, BusinessRule, Function,
    RefIdInfo, RefDateInfo, PrimaryInfo, SecondaryInfo, ExtraInfo, OtherInfo, LogInfo
}

/// <summary>
/// A tree check box's state.
/// </summary>
public enum CheckBoxState
{
    Unchecked, Checked, Indeterminate
}
