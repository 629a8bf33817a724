/*
 * Describes where a column's value comes from (ColumnType) and its data type (ColumnDataType),
 * which ColumnService uses for filter syntax and input types. Each constructor derives defaults
 * differently.
 */
using ZennemexNetShared.Enumerators;
using System;

namespace CalbeNex.Grid
{
    public record ColumnInfo
    {
        public ColumnType ColumnType { get; set; }
        public ColumnDataType ColumnDataType { get; set; }
        /// <summary>
        /// A call with no arguments binds here and gives Custom and Unknown.
        /// </summary>
        public ColumnInfo(ColumnType ColumnType = ColumnType.Custom, ColumnDataType ColumnDataType = ColumnDataType.Unknown)
        {
            this.ColumnType = ColumnType;
            this.ColumnDataType = ColumnDataType;
        }
        /// <summary>
        /// A single ColumnType argument binds here rather than to the optional-parameter overload.
        /// For example, BusinessRule gets Decimal and Function gets Date.
        /// </summary>
        public ColumnInfo(ColumnType ColumnType)
        {
            this.ColumnType = ColumnType;
            switch (this.ColumnType)
            {
                case ColumnType.BusinessRule:
                    ColumnDataType = ColumnDataType.Decimal;
                    break;
                case ColumnType.Function:
                    ColumnDataType = ColumnDataType.Date;
                    break;
                default:
                    ColumnDataType = ColumnDataType.Unknown;
                    break;
            }
        }
        /// <summary>
        /// Supplying only a data type implies a plain TableField column.
        /// </summary>
        public ColumnInfo(ColumnDataType ColumnDataType)
        {
            ColumnType = ColumnType.TableField;
            this.ColumnDataType = ColumnDataType;
        }
    }
}
