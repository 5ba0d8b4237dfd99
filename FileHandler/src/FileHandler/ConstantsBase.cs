namespace FileHandler
{
    /// <summary>
    /// Integer constants of the handler classes, read from the assembly's packed constant resource
    /// through Core.Constants; index is the byte offset of the value.
    /// </summary>
    internal static class ConstantsBase
    {
        internal static int GetHandlerConstant(int index)
        {
            return Core.Constants.GetInt32(index);
        }
    }

    /// <summary>
    /// Strings of the handler classes (table and column names), read from the assembly's packed
    /// string resource through Core.Messages; index is the byte offset of the entry.
    /// </summary>
    internal static class ConstantsInView
    {
        internal static string GetImplConstant(int index)
        {
            return Core.Messages.GetString(index);
        }
    }
}
