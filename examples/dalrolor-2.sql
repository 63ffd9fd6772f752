-- A second DalroLor database (OW), same tables.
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
('20000000-0000-0000-0000-000000000001', 2001, 'A-2001', 'CRM-2001', 'Oak Valley SD', 'west', 'Oak Valley Middle', 'OVM', 'Direct', 'oakvalley.dalrolor.com', 'CA', 'Reading', 300, 'shard-2'),
('20000000-0000-0000-0000-000000000002', 2002, 'A-2002', 'CRM-2002', 'Oak Valley SD', 'west', 'ZZ Old Campus', NULL, 'Direct', 'oldcampus.dalrolor.com', 'CA', 'Reading', 40, 'shard-2'),
('20000000-0000-0000-0000-000000000003', 2003, 'A-2003', 'CRM-2003', 'Pine Hill USD', 'west', 'Pine Hill Elementary', 'PHE', 'Direct', 'pinehill.dalrolor.com', 'NV', 'Math', NULL, 'shard-2');

INSERT INTO users VALUES
('21000000-0000-0000-0000-000000000001', '20000000-0000-0000-0000-000000000001', 'mkim', 'Min', 'Kim', 'min.kim@oakvalley.org'),
('21000000-0000-0000-0000-000000000002', NULL, 'nobody', '', '', 'nobody'),
('21000000-0000-0000-0000-000000000003', '20000000-0000-0000-0000-000000000003', 'dlee', 'Dana', 'Lee', 'dana..lee@pinehill.org');
