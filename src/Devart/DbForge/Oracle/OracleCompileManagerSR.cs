namespace Devart.DbForge.Oracle
{
    /// <summary>
    /// The module's strings: column headers, which the grids and the CSV export share, and the menu
    /// command's text.
    /// </summary>
    internal static class OracleCompileManagerSR
    {
        public static string ColumnChecked { get { return "Compile"; } }

        public static string ColumnType { get { return "Type"; } }

        public static string ColumnName { get { return "Name"; } }

        public static string ColumnOwner { get { return "Owner"; } }

        public static string ColumnCompiled { get { return "Status"; } }

        public static string ColumnResult { get { return "Result"; } }

        public static string CompileInvalidObjectsText { get { return "Compile Invalid Objects"; } }

        public static string CompileInvalidObjectsDescription { get { return "Lists the invalid objects of the connection and recompiles them"; } }
    }
}
