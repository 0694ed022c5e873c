/*
 * Names report status codes, with zero meaning success and each later member a distinct
 * non-success outcome.
 */
namespace CVReportSearch
{
    public enum reportStatusFlags
    {
        /// <summary>
        /// Later members number upward implicitly, so GETCSVFAILED is 1 and MARKDELETEDREPORT is
        /// 10.
        /// </summary>
        SUCCESSFULL = 0
        , GETCSVFAILED
        , PARSESCHEMAFAILED
        , CREATEDATASOURCEFAILED
        , POSTCOLUMNSCHEMAFAILED
        , SendCSVFAILED
        , PARSECSVFAILED
        , SAVEFEDERATEDINFOFAILED
        , FETCHREPORTCONTENTFAILED
        , SCHEMAEMPTYFORREPORT
        , MARKDELETEDREPORT
    }
}
