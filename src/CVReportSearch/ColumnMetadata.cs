namespace CVReportSearch
{
    /// <summary>
    /// A column as the search store knows it: its cleaned name, the name shown, and its type.
    /// </summary>
    public class ColumnMetadata
    {
        public string name;
        public string displayName;
        public string type;
    }
}
