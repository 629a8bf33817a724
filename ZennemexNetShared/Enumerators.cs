namespace ZennemexNetShared.Enumerators;

public enum ColumnAlignment { Left, Center, Right }

public enum ColumnDataType
{
    Unknown, Bool, Decimal, Integer, Date, DateOnly, DateTime,
    DateTimeWithoutSecond, Time, TimeOnly, SmallDateTime, SmallTime
}

/// <summary>
/// Where a grid column's value lives. The Info members are the JSON columns of a model; Relation
/// and Other are older names of TableField and Unknown.
/// </summary>
public enum ColumnType
{
    Unknown, TableField, Custom, BusinessRule, Function,
    RefIdInfo, RefDateInfo, PrimaryInfo, SecondaryInfo, ExtraInfo, OtherInfo, LogInfo,
    Relation = TableField,
    Other = Unknown
}

/// <summary>
/// A tree check box's state, under the tree view's names and the custom tree view's names.
/// </summary>
public enum CheckBoxState
{
    Unchecked, Checked, Indeterminate,
    UnSelected = Unchecked,
    Selected = Checked,
    Intermediate = Indeterminate
}
