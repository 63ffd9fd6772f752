-- A DalroLor database (OW): schools with their customers, and users.
CREATE TABLE orgs (
    school_id uuid PRIMARY KEY,
    customer_id bigint NOT NULL,
    account_id text,
    crm_id text,
    customer_name text,
    realm_name text,
    school_name text,
    school_aka_name text,
    sales_channel_type text,
    dns_name text,
    state text,
    product_type text,
    entitlement_quantity bigint,
    shard text
);

CREATE TABLE users (
    user_id uuid PRIMARY KEY,
    school_id uuid,
    user_name text,
    first_name text,
    last_name text,
    email text
);

INSERT INTO orgs VALUES
('10000000-0000-0000-0000-000000000001', 1001, 'A-1001', 'CRM-1001', 'Maple Grove USD', 'east', 'Maple Grove Elementary', 'MGE', 'Direct', 'maplegrove.dalrolor.com', 'OR', 'Reading', 500, 'shard-1'),
('10000000-0000-0000-0000-000000000002', 1002, 'A-1002', 'CRM-1002', 'Sunnyside SD', 'east', 'Demo School', NULL, 'Direct', 'demo.dalrolor.com', 'WA', 'Reading', 0, 'shard-1'),
('10000000-0000-0000-0000-000000000003', 1003, 'A-1003', NULL, 'Cedar County SD', 'east', 'Cedar Ridge High', 'CRH', 'Reseller', 'cedar.dalrolor.com', 'ID', 'Math', 250, 'shard-1'),
('10000000-0000-0000-0000-000000000004', 1004, 'A-1004', 'CRM-1004', 'Birch USD', 'east', 'Birch Academy', NULL, 'Internal', 'birch.dalrolor.com', 'OR', 'Math', 100, 'shard-1');

INSERT INTO users VALUES
('11000000-0000-0000-0000-000000000001', '10000000-0000-0000-0000-000000000001', 'jdoe', 'Jane', 'Doe', 'jane.doe@maplegrove.org'),
('11000000-0000-0000-0000-000000000002', '10000000-0000-0000-0000-000000000099', 'bstone', 'Bob', 'Stone', 'bob@example.com'),
('11000000-0000-0000-0000-000000000003', '10000000-0000-0000-0000-000000000001', 'tuser', 'Test', 'User', 'tuser@maplegrove.org'),
('11000000-0000-0000-0000-000000000004', '10000000-0000-0000-0000-000000000003', 'creyes', 'Carla', 'Reyes', 'carla@noemail.com');
