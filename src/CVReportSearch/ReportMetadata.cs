using System.Collections.Generic;
using CVGuiMsg;

namespace CVReportSearch
{
    /// <summary>
    /// One data source pushed to the search store: a report's table, its summary, or a
    /// federation. A class, so that changes made through a copy reach the caller.
    /// </summary>
    public class ReportMetadata
    {
        public int reportId;
        public string reportDisplayName;
        public string description;
        public string dataSourceName;
        public int datasourceId;
        public int handlerId;
        public string handlerName;
        public int federationId;
        public string tableName;
        public string hyperLink;
        public CVReportSearchMsgType type;
        public reportStatusFlags error;
        public List<ColumnMetadata> columns = new List<ColumnMetadata>();
    }
}
