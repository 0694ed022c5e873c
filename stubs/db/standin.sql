-- The stand-in database's own part: what the host keeps elsewhere, the cloud database's metrics
-- report list, and sample rows. psql variables: webconsole (the web console URL of client 0) and
-- analytics (the analytics server URL).

-- AdminUser, AdminUserGUID, AnalyticsURL, CloudId, MetricsInstalled (1 or 0), ExcludedReports (XML)
CREATE TABLE StandInSetting (
    Name VARCHAR(64) PRIMARY KEY,
    Value TEXT NOT NULL
);

CREATE TABLE StandInWebConsole (
    ClientId INTEGER PRIMARY KEY,
    WebURL TEXT NOT NULL
);

CREATE TABLE StandInMetricsReport (
    ReportId INTEGER PRIMARY KEY,
    ReportName TEXT NOT NULL,
    Description TEXT NOT NULL DEFAULT '',
    Hyperlink TEXT NOT NULL DEFAULT '',
    Status TEXT
);

-- The cloud database's report list, in the columns DBOperation.GetMetricsReportInfo reads;
-- i_ballReport = 1 lists every report, else only i_reportId.
CREATE FUNCTION RptGetMetricsReportInfo("i_UserId" INTEGER, "i_reportId" INTEGER, "i_commUniId" INTEGER,
    "i_optParameters" TEXT, "i_ballReport" INTEGER)
RETURNS TABLE ("ReportId<DONOTSHOW>" INTEGER, "Report Name<reportConfigurationActions>" TEXT, "Description" TEXT,
    "Hyperlink<DONOTSHOW>" TEXT, "Status" TEXT)
AS $$
    SELECT ReportId, ReportName, Description, Hyperlink, Status FROM StandInMetricsReport
    WHERE "i_ballReport" = 1 OR ReportId = "i_reportId"
    ORDER BY ReportId
$$ LANGUAGE sql;

INSERT INTO StandInSetting (Name, Value) VALUES
    ('AdminUser', 'admin'),
    ('AdminUserGUID', '6f1c2e9a-3b7d-4c5e-9a10-2d4f8b6c0e71'),
    ('AnalyticsURL', :'analytics'),
    ('CloudId', '2'),
    ('MetricsInstalled', '1'),
    ('ExcludedReports', '<ExcludeReportInfo><customReports><ExcludedReport><ReportId>3</ReportId></ExcludedReport></customReports></ExcludeReportInfo>');

INSERT INTO StandInWebConsole (ClientId, WebURL) VALUES (0, :'webconsole');

INSERT INTO StandInMetricsReport (ReportId, ReportName, Description, Hyperlink, Status) VALUES
    (1001, 'SLA Summary', 'Clients that met their "SLA" last week', '/reports/sla', 'Enabled'),
    (1002, 'Disk Library Growth', 'Growth of each disk library', '/reports/library-growth', 'ENABLED'),
    (1003, 'License Usage', 'Licenses used by each agent', '/reports/license', 'Disabled');
