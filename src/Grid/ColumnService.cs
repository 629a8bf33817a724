/*
 * Turns a column's filter input into an entry in the grid's FilterList. For local sources the
 * entry is the raw word keyed by Property; otherwise it is a SQL-style condition keyed by Id.
 * GetActualPropertyName resolves the expression a column sorts and filters on, including MySQL
 * JSON extraction for non-table columns. GetInputType chooses the HTML input type for the filter
 * box.
 */
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Services;
using System.Globalization;

namespace CalbeNex.Grid
{
    public class ColumnService
    {
        public static void SetFilter(Column column)
        {
            // Runs for both local and remote sources. Null gives "", 0 gives "false" and any other
            // value gives "true", so 1 gives "true".
            if (column.PropertyInfo?.ColumnDataType == ColumnDataType.Bool)
            {
                column._FilterWord = column._FilterBoolVal == null ? "" : column._FilterBoolVal == 0 ? "false" : "true";
            }
            if (column.Grid.IsLocalSource)
            {
                // Whitespace-only input removes the column's filter instead of storing a blank
                // one.
                if (column._FilterWord.Trim().Length <= 0)
                {
                    if (column.Grid.FilterList.ContainsKey(column.Property))
                    {
                        column.Grid.FilterList.Remove(column.Property);
                    }
                }
                else
                {
                    if (column.Grid.FilterList.ContainsKey(column.Property))
                    {
                        column.Grid.FilterList[column.Property] = column._FilterWord;

                    }
                    else
                    {
                        column.Grid.FilterList.Add(column.Property, column._FilterWord);
                    }
                }
            }
            else
            {
                var wFilterPhrase = "";
                // Empty input leaves wFilterPhrase empty, so the check after the switch removes
                // any existing entry.
                if (column._FilterWord.Trim().Length > 0)
                {
                    switch (column.PropertyInfo?.ColumnDataType)
                    {
                        case ColumnDataType.Bool:
                            // A value that fails to parse, such as "yes", produces no phrase, so
                            // the column's previous filter is dropped.
                            if (bool.TryParse(column._FilterWord.Trim(), out bool wBool))
                            {
                                // PropertyInfo is non-null here because the switch matched Bool.
                                // TableField columns compare with 1/0, and other kinds compare
                                // with true/false.
                                if (column.PropertyInfo!.ColumnType == ColumnType.TableField)
                                {
                                    wFilterPhrase = $"{GetActualPropertyName(column)} = {(wBool ? "1" : "0")}";
                                }
                                else
                                {
                                    wFilterPhrase = $"{GetActualPropertyName(column)} = {(wBool ? "true" : "false")}";
                                }
                            }
                            break;
                        case ColumnDataType.Decimal:
                            if (decimal.TryParse(column._FilterWord.Trim(), out Decimal wNumber))
                            {
                                // Invariant formatting keeps a dot separator, so 12.5 gives
                                // "Amount = 12.5" whatever the current culture.
                                wFilterPhrase = $"{GetActualPropertyName(column)} = {wNumber.ToString(CultureInfo.InvariantCulture)}";
                            }
                            break;
                        case ColumnDataType.Date:
                            if (DateTime.TryParse(column._FilterWord.Trim(), out DateTime wDateTime))
                            {
                                // Date compares the full timestamp. DateOnly wraps the column in
                                // DATE(), Time wraps it in time(), and TimeOnly compares the
                                // column itself with HH:mm:ss.
                                wFilterPhrase = $"{GetActualPropertyName(column)} = '{wDateTime.ToString("yyyy-MM-dd HH:mm:ss")}'";
                            }
                            break;
                        case ColumnDataType.DateOnly:
                            if (DateTime.TryParse(column._FilterWord.Trim(), out DateTime wDateOnly))
                            {
                                wFilterPhrase = $"DATE({GetActualPropertyName(column)}) = '{wDateOnly.ToString("yyyy-MM-dd")}'";
                            }
                            break;
                        case ColumnDataType.Time:
                            if (DateTime.TryParse(column._FilterWord.Trim(), out DateTime wTime))
                            {
                                wFilterPhrase = $"time({GetActualPropertyName(column)}) = '{wTime.ToString("HH:mm:ss")}'";
                            }
                            break;
                        case ColumnDataType.TimeOnly:
                            if (DateTime.TryParse(column._FilterWord.Trim(), out DateTime wTimeOnly))
                            {
                                wFilterPhrase = $"({GetActualPropertyName(column)}) = '{wTimeOnly.ToString("HH:mm:ss")}'";
                            }
                            break;
                        default:
                            // Text search is lowercased and trimmed, and on MySQL backslashes are
                            // doubled. Single quotes are doubled, so "O'Brien" gives "name like
                            // '%o''brien%'".
                            var wSearchWord = column._FilterWord.ToLower().Trim();
                            if (ZennemexDatabaseEngine.DataBaseType == enumDataBaseType.MySql)
                            {
                                wSearchWord = wSearchWord.Replace("\\", "\\\\");
                            }
                            wSearchWord = wSearchWord.Replace("'", "''");

                            // Non-TableField columns on MySQL get an accent- and case-insensitive
                            // collation.
                            if (column.PropertyInfo?.ColumnType != ColumnType.TableField && ZennemexDatabaseEngine.DataBaseType == enumDataBaseType.MySql)
                            {
                                wFilterPhrase = $"{GetActualPropertyName(column)} like '%{wSearchWord}%' COLLATE utf8mb4_0900_ai_ci";
                            }
                            else
                            {
                                wFilterPhrase = $"{GetActualPropertyName(column)} like '%{wSearchWord}%'";
                            }
                            break;
                    }
                }
                // The remote entry is keyed by Id, not Property, so it differs from the local
                // branch.
                if (wFilterPhrase.Trim().Length <= 0)
                {
                    if (column.Grid.FilterList.ContainsKey(column.Id))
                    {
                        column.Grid.FilterList.Remove(column.Id);
                    }
                }
                else
                {
                    if (column.Grid.FilterList.ContainsKey(column.Id))
                    {
                        column.Grid.FilterList[column.Id] = wFilterPhrase;
                    }
                    else
                    {
                        column.Grid.FilterList.Add(column.Id, wFilterPhrase);
                    }
                }
            }
        }
        /// <summary>
        /// Only on MySQL, and only when ColumnType is neither TableField nor Unknown, is the enum
        /// name used as a JSON column. For example, Custom with Property "price" gives Custom
        /// -&gt;&gt; '$."price"'. Bool uses -&gt; to keep the JSON value rather than its unquoted
        /// text. All other cases, including a null PropertyInfo, return Property.
        /// </summary>
        public static string GetActualPropertyName(Column column)
        {
            string result = "";

            if (column.PropertyInfo != null
                && column.PropertyInfo.ColumnType != ColumnType.TableField
                && column.PropertyInfo.ColumnType != ColumnType.Unknown
                && ZennemexDatabaseEngine.DataBaseType == enumDataBaseType.MySql)
            {
                if (column.PropertyInfo.ColumnDataType == ColumnDataType.Bool)
                {
                    result = $"{column.PropertyInfo.ColumnType} -> '$.\"{column.Property}\"'";
                }
                else
                {
                    result = $"{column.PropertyInfo.ColumnType} ->> '$.\"{column.Property}\"'";
                }
            }

            return result.Length > 0 ? result : column.Property;
        }
        /// <summary>
        /// A null PropertyInfo, Bool or any unlisted data type falls back to "text".
        /// </summary>
        public static string GetInputType(Column column)
        {
            var result = "text";
            switch (column.PropertyInfo?.ColumnDataType)
            {
                case ColumnDataType.Decimal:
                    result = "number";
                    break;
                case ColumnDataType.Date:
                    result = "datetime-local";
                    break;
                case ColumnDataType.DateOnly:
                    result = "date";
                    break;
                case ColumnDataType.Time:
                case ColumnDataType.TimeOnly:
                    result = "time";
                    break;
            }

            return result;
        }
    }
}
