-- The CVReportSearch table: one row per data source pushed to the search store (a report's
-- table, its _DUMMY summary, or a federation), with the step's status.
CREATE TABLE CVReportSearch (
    ReportID INTEGER NOT NULL DEFAULT 0,
    SlrDataSourceName VARCHAR(1024),
    SlrDataSourceID INTEGER NOT NULL DEFAULT 0,
    FederationID INTEGER NOT NULL DEFAULT 0,
    Type INTEGER NOT NULL DEFAULT 0,
    HandlerName VARCHAR(1024),
    MetaData TEXT,
    Flags INTEGER NOT NULL DEFAULT 0,
    Status INTEGER NOT NULL DEFAULT 0
);
