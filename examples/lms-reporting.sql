-- Sample LMS reporting database (PostgreSQL, behind the SQL Server stand-in): the organisations of every realm.
CREATE TABLE "Organizations" (
    "ID" varchar(36) PRIMARY KEY,
    "Name" varchar(200) NOT NULL,
    "Description" varchar(400) NOT NULL,
    "CustomerType" varchar(50) NOT NULL,
    "State" varchar(2) NOT NULL,
    "DateCreated" timestamp NOT NULL,
    "DistrictID" integer NOT NULL,
    "ExternalID" integer NOT NULL,
    "NWEA" boolean NOT NULL,
    "Renaissance" boolean NOT NULL,
    "Scantron" boolean NOT NULL,
    "Realm" integer NOT NULL,
    "Tags" varchar(400)
);

INSERT INTO "Organizations" VALUES
('ORG-1001', 'Lakeside Elementary', 'Public elementary school', 'District', 'WA', '2021-08-02 09:30:00', 100, 5001, true, false, false, 2, NULL),
('ORG-1002', 'Demo Academy', 'Sales demonstration school', 'District', 'TX', '2022-01-15 14:00:00', 200, 5002, false, true, false, 2, 'sales'),
('ORG-1003', 'X', 'Test site', 'Internal', 'CA', '2020-05-20 08:00:00', 300, 5003, false, false, true, 3, NULL),
('ORG-1004', 'QA Test District', 'Quality assurance', 'Internal', 'NY', '2019-11-11 11:11:11', 400, 5004, false, false, false, 3, 'qa'),
('ORG-1005', 'Hillcrest Middle', 'Public middle school', 'District', 'OR', '2023-02-01 07:45:00', 100, 5005, true, true, false, 2, NULL),
('ORG-1006', 'Northwind High', 'Public high school', 'District', 'ID', '2018-09-03 10:00:00', 500, 5006, false, false, false, 3, 'internal');
