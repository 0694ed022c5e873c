// Stand-ins for the host's message types, with only the members and enum values that
// CVReportSearch and the stand-in servers use. The XML ones travel through XmlManagedMsg, the
// DCubeDataContract ones as JSON.
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace CVGuiMsg
{
    public enum CVReportSearchMsgType
    {
        // Zero, so that a row whose type was never set counts as a custom report.
        CVREPORTSEARCHTYPE_CUSTOMREPORTS = 0,
        Metric = 1,
        RPT_METRICS_TYPE = Metric,
        // The custom reports' federation row.
        CVREPORTSEARCHSVR = 2,
        // The metrics reports' federation row.
        INDEXFEDERATION_FOR_CLOUDREPORTS = 3
    }

    public class CVReportSearchRow
    {
        public int FederationId;
        public int DatasourceID;
        public string DataSourceName;
        public CVReportSearchMetadata metaData;
    }

    public class CVReportSearchMetadata
    {
        public string reportName;
        public int handlerId;
        public string handlerName;
        public string tableName;
        public string description;
        public string hyperLink;
        public List<CvEntitiesMsg.NameValue> columnList;
    }
}

namespace CvEntitiesMsg
{
    public class NameValue
    {
        public string name;
        public string value;
    }
}

namespace WebReportMsg
{
    public enum AdvanceReportStatus
    {
        CV_RPT_OK = 0,
        CV_RPT_SESSION_ERROR,
        CV_RPT_WS_LOGIN_USER_ERROR,
        CV_RPT_WS_AWS_URL_ERROR,
        CV_RPT_WS_CS_NAME_ERROR,
        CV_RPT_WS_APACHEURL_ERROR,
        CV_RPT_WS_CUS_ERROR,
        CV_RPT_WS_METRICS_ERROR,
        CV_RPT_WS_ALL_ERROR
    }

    public class ExcludeReportInfo
    {
        public List<ExcludedReport> customReports;
    }

    public class ExcludedReport
    {
        public int ReportId;
    }
}

namespace AppMsg
{
    public class GenericResponse
    {
        public List<Response> response;
    }

    public class Response
    {
        public int errorCode;
    }
}

namespace DM2ContentIndexingMsg
{
    public enum SEDSType
    {
        SEDSType_FEDERATED_SUBFACETS,
        SEDSType_FEDERATED_DATASOURCES,
        FederatedSearch
    }

    public class SEProperty
    {
        public string propertyName;
        public string propertyValue;
    }

    public class Error
    {
        public int errorCode;
    }

    public class CreateDataSourceReq
    {
        public CreateCollectionReq collectionReq;
        public SEDataSource dataSource;
    }

    public class CreateCollectionReq
    {
        public CIServer ciserver;
        public string collectionName;
    }

    public class CIServer
    {
        public int cloudID;
    }

    public class SEDataSource
    {
        public int datasourceId;
        public string datasourceName;
        public int attribute;
        public SEDSType datasourceType;
        public List<SEProperty> properties;
    }

    public class GetCollectionsResp
    {
        public List<SECollectionInfo> collections;
    }

    public class SECollectionInfo
    {
        public int coreId;
        public List<SEDataSource> datasources;
    }

    public class ManageSchemaReq
    {
        public int datasourceId;
        public CVSchema schema;
    }

    public class CVSchema
    {
        public List<CVSchemaField> schemaFields;
    }

    public class CVSchemaField
    {
        public string fieldName;
        public string type;
        public bool searchDefault;
        public bool stored;
        public bool indexed;
    }
}

namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public class FederatedSearchInfo
    {
        public int dataSourceId;
        public string dataSourceName;
        public int federateSearchId;
        public string federateSearchName;
        public List<SearchHandlerInfo> handlerInfos;
        public ErrorInfo error;
    }

    public class ErrorInfo
    {
        public int errorCode;
        public string errLogMessage;
    }

    public class FederatedSearchInfos
    {
        public List<FederatedSearchInfo> federatedSearchInfos;
    }

    public class SearchHandlerInfo
    {
        public int dataSourceId;
        public string dataSourceName;
        public int handlerId;
        public string handlerName;
        public HandlerInfo handlerInfo;
    }

    public class HandlerInfo
    {
        public Dictionary<string, List<string>> defaultParams;
    }

    public class SearchHandlerInfoResp
    {
        public List<SearchHandlerInfo> handlerInfos;
    }

    public class DataSourceBasicInfo
    {
        public List<DataSourceInfo> datasources;
    }

    public class DataSourceInfo
    {
        public int dataSourceId;
        public string dataSourceName;
        public SEDSType dataSourceType;
    }
}
