/*
 * Holds a single static, mutable list of strings that any code in the process can read or change.
 */
namespace CalbeNex.Modal;

public static class NestedModalStackList
{
    public static List<string> StackList = [];
}
