-- Sample LMS realm database (PostgreSQL, behind the SQL Server stand-in): the users of one realm; load it into each realm's database.
CREATE TABLE "Users" (
    "ID" varchar(36) PRIMARY KEY,
    "UserName" varchar(100) NOT NULL,
    "FirstName" varchar(100) NOT NULL,
    "LastName" varchar(100) NOT NULL,
    "Email" varchar(200) NOT NULL,
    "SchoolID" varchar(36) NOT NULL,
    "DistrictID" integer NOT NULL,
    "GroupID" integer NOT NULL,
    "SchoolType" integer NOT NULL,
    "Tags" varchar(400) NOT NULL
);

INSERT INTO "Users" VALUES
('U-1', 'ajones', 'Alice', 'Jones', 'alice.jones@lakeside.org', 'ORG-1001', 100, 10, 1, ''),
('U-2', 'demo.teacher', 'Demo', 'Teacher', 'demo@example.com', 'ORG-1002', 200, 20, 1, 'sales'),
('U-3', 'bsmith', '', 'Smith', 'bsmith@lakeside.org', 'ORG-1001', 100, 10, 1, ''),
('U-4', 'qa.tester', 'Quinn', 'Tester', 'quinn@noemail.com', 'ORG-1004', 400, 40, 2, 'internal'),
('U-5', 'cwhite', 'Carol', 'White', 'cwhite', 'ORG-1005', 100, 50, 2, ''),
('U-6', 'dlee', 'Dan', 'Lee', 'dan.lee@hillcrest.org', 'ORG-1005', 100, 50, 2, '');
