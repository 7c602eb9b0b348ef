-- A sample report to render: tenancy ACME (TID 1), report 1, revision 1, with style and data XML.
INSERT INTO TBL_TENANT (TENANT_CD) VALUES ('ACME');
INSERT INTO TBL_REPORT_DEFINITION VALUES (1, 1, 'PDF', 'SALES');
INSERT INTO TBL_RG_REPORT_INSTANCE VALUES (1, 1, 'Monthly sales', 1, 'Sales by month', 0);
INSERT INTO TBL_RG_REPORT_REVISION (REPORT_INSTANCE_ID, REVISION_NB, TID, REPORT_NAME_NM, OUTPUT_FORMAT_CD,
    ERROR_MESSAGE_FG, START_DT, OUTPUT_LANG_CD, REPORT_STATUS)
  VALUES (1, 1, 1, 'Monthly sales', 'PDF', 0, '2026-01-01 00:00:00', 'EN', '2');
INSERT INTO TBL_RG_REPORT_XML VALUES (1, 1, 1,
  convert_to('<Report><Chart><XAxis><Title>Month</Title></XAxis><YAxis><Title>Sales</Title></YAxis></Chart></Report>', 'UTF8'),
  convert_to('<DataSources><Query>SELECT MONTH, SALES FROM SALES</Query></DataSources>', 'UTF8'));
