/*
 * Checks that a SolrStorage keeps the cloud id it was built with: building a second one with cloud
 * id 5 does not change the id 2 that the first uses when it creates a data source.
 */
using DM2ContentIndexingMsg;
using JalroRia;
using Xunit;

namespace CVReportSearch.Tests
{
    public class SolrStorageTests : StandInTest
    {
        [Fact]
        public void EachStorage_KeepsItsOwnCloudId()
        {
            HttpConnect.init("admin", "guid-1", "commserv", Analytics.Url + "/Login");
            SolrStorage storage = new SolrStorage(Analytics.Url, 2, "guid-1");
            new SolrStorage(Analytics.Url, 5, "guid-1");

            ReportMetadata report = new ReportMetadata { dataSourceName = "Jobs_2_CustomReport_1" };
            Assert.True(storage.CreateDataSource(ref report, SEDSType.SEDSType_FEDERATED_SUBFACETS));
            Assert.Equal(2, Analytics.DataSource("Jobs_2_CustomReport_1").CloudId);
        }
    }
}
