-- The tables and stored procedures that the DALs call, for PostgreSQL. One function per stored
-- procedure, its parameters and result columns named as the DAL names them (PostgreSQL lower-cases
-- them). Row versions (LastChanged) are 8-byte bytea values, renewed on every write.
-- Load: psql -v ON_ERROR_STOP=1 -f db/schema.sql
CREATE SCHEMA dbo;
CREATE SCHEMA int_uset;
CREATE SEQUENCE dbo.rowversion;

CREATE TABLE dbo.branch (
    branchid serial PRIMARY KEY,
    branchguid uuid NOT NULL UNIQUE,
    branchname text,
    menulevels text,
    branchimagepath text,
    branchimagename text,
    displaybranchimage text,
    currencysymbol text,
    companyfilepath text,
    menufilename text,
    varbase text,
    varcat text,
    varprivate text,
    vartoken text,
    securitypincode bytea
);

CREATE TABLE dbo.kitchen (
    kitchenid serial PRIMARY KEY,
    branchid int NOT NULL REFERENCES dbo.branch,
    kitchendescriptshort text
);

CREATE TABLE dbo.foodimg (
    foodimgid serial PRIMARY KEY,
    branchid int NOT NULL REFERENCES dbo.branch,
    foodimg bytea NOT NULL,
    imagename text
);

CREATE TABLE dbo.menucard (
    menucardid serial PRIMARY KEY,
    branchid int NOT NULL REFERENCES dbo.branch,
    parentmenucardid int,
    menuitemcode text,
    menucarddescript text,
    menucarddescriptshort text,
    price numeric(12, 2),
    price2 numeric(12, 2),
    issubmenu boolean NOT NULL DEFAULT false,
    levelno int,
    issoldout boolean NOT NULL DEFAULT false,
    isspecial boolean NOT NULL DEFAULT false,
    isactive boolean NOT NULL DEFAULT true,
    ord int,
    kitchenid int REFERENCES dbo.kitchen,
    foodimgbranchid int,
    foodimgid int REFERENCES dbo.foodimg,
    createdby text,
    modifiedby text,
    lastchanged bytea NOT NULL DEFAULT int8send(nextval('dbo.rowversion'))
);

CREATE TABLE int_uset.users (
    userid serial PRIMARY KEY,
    loginname text NOT NULL UNIQUE,
    firstname text,
    lastname text,
    displayname text,
    usertype int,
    isactive boolean,
    password bytea,
    hash bytea,
    createdon timestamp,
    createdby text,
    modifiedon timestamp,
    modifiedby text,
    lastchanged bytea NOT NULL DEFAULT int8send(nextval('dbo.rowversion'))
);

CREATE TABLE int_uset.rolelevel (
    rolelevelid int PRIMARY KEY,
    descript text
);

CREATE TABLE int_uset.roles (
    roleid serial PRIMARY KEY,
    name text NOT NULL,
    rank int NOT NULL,
    roletype int,
    createdon timestamp,
    createdby text,
    lastchanged bytea NOT NULL DEFAULT int8send(nextval('dbo.rowversion'))
);

CREATE TABLE int_uset.userroles (
    userid int REFERENCES int_uset.users,
    roleid int REFERENCES int_uset.roles,
    createdby text,
    PRIMARY KEY (userid, roleid)
);

CREATE TABLE int_uset.menus (
    menuid text PRIMARY KEY,
    menuparentid text,
    menutitle text,
    linkurl text,
    issubmenu boolean,
    ord int,
    iconname text,
    menulevel int
);

CREATE TABLE int_uset.menuroles (
    menuid text REFERENCES int_uset.menus,
    roleid int REFERENCES int_uset.roles,
    createdby text,
    PRIMARY KEY (menuid, roleid)
);

CREATE TABLE int_uset.sessions (
    sessionno serial PRIMARY KEY,
    userid int NOT NULL REFERENCES int_uset.users,
    loggedon timestamp NOT NULL DEFAULT now(),
    loggedoff timestamp
);

-- Branch and connection lookups

CREATE FUNCTION dbo.sp_r_getBranchInfo(branchguid uuid)
RETURNS TABLE (branchname text, menulevels text, branchimagepath text, branchimagename text, displaybranchimage text)
LANGUAGE sql AS $$
    SELECT b.branchname, b.menulevels, b.branchimagepath, b.branchimagename, b.displaybranchimage
    FROM dbo.branch b WHERE b.branchguid = $1
$$;

CREATE FUNCTION dbo.sp_r_getBranchIdGuidVerify(branchguid uuid, OUT varbase text, OUT varcat text,
    OUT varprivate text, OUT vartoken text, OUT varified int, OUT companyfilepath text, OUT menufilename text)
LANGUAGE sql AS $$
    SELECT b.varbase, b.varcat, b.varprivate, b.vartoken, (b.branchid IS NOT NULL)::int, b.companyfilepath, b.menufilename
    FROM (SELECT 1) one LEFT JOIN dbo.branch b ON b.branchguid = $1
$$;

CREATE FUNCTION dbo.sp_r_getSecurityPinVerify(securitypincode bytea, OUT varbase text, OUT varcat text,
    OUT varprivate text, OUT vartoken text, OUT varified int, OUT branchguid uuid)
LANGUAGE sql AS $$
    SELECT b.varbase, b.varcat, b.varprivate, b.vartoken, (b.branchid IS NOT NULL)::int,
        coalesce(b.branchguid, '00000000-0000-0000-0000-000000000000')
    FROM (SELECT 1) one LEFT JOIN dbo.branch b ON b.securitypincode = $1
    ORDER BY b.branchid LIMIT 1
$$;

CREATE FUNCTION dbo.sp_r_getKitchenList(branchguid uuid)
RETURNS TABLE (kitchenid int, kitchendescriptshort text)
LANGUAGE sql AS $$
    SELECT k.kitchenid, k.kitchendescriptshort
    FROM dbo.kitchen k JOIN dbo.branch b ON b.branchid = k.branchid
    WHERE b.branchguid = $1 ORDER BY k.kitchenid
$$;

-- Menu card

CREATE FUNCTION dbo.sp_r_getMenuCard(branchguid uuid)
RETURNS TABLE (branchid int, menucardid int, parentmenucardid int, menuitemcode text, menucarddescript text,
    menucarddescriptshort text, issubmenu boolean, levelno int, issoldout boolean, currencysymbol text,
    price numeric, kitchenid int, foodimgid int, foodimg bytea)
LANGUAGE sql AS $$
    SELECT m.branchid, m.menucardid, m.parentmenucardid, m.menuitemcode, m.menucarddescript,
        m.menucarddescriptshort, m.issubmenu, m.levelno, m.issoldout, b.currencysymbol,
        m.price, m.kitchenid, m.foodimgid, coalesce(i.foodimg, '')
    FROM dbo.menucard m JOIN dbo.branch b ON b.branchid = m.branchid
        LEFT JOIN dbo.foodimg i ON i.foodimgid = m.foodimgid
    WHERE b.branchguid = $1 AND m.isactive ORDER BY m.levelno, m.ord
$$;

CREATE TYPE dbo.menucarditem AS (menucardid int, parentmenucardid int, menuitemcode text, menucarddescript text,
    menucarddescriptshort text, price numeric, price2 numeric, issubmenu boolean, levelno int, issoldout boolean,
    isspecial boolean, isactive boolean, ord int, kitchenid int, branchid int, foodimgid int, foodimg bytea,
    imagename text, lastchanged bytea);

CREATE FUNCTION dbo.sp_r_getMenuCardItem(branchguid uuid, menucardid int)
RETURNS SETOF dbo.menucarditem
LANGUAGE sql AS $$
    SELECT m.menucardid, m.parentmenucardid, m.menuitemcode, m.menucarddescript, m.menucarddescriptshort,
        m.price, m.price2, m.issubmenu, m.levelno, m.issoldout, m.isspecial, m.isactive, m.ord, m.kitchenid,
        m.foodimgbranchid, m.foodimgid, coalesce(i.foodimg, ''), i.imagename, m.lastchanged
    FROM dbo.menucard m JOIN dbo.branch b ON b.branchid = m.branchid
        LEFT JOIN dbo.foodimg i ON i.foodimgid = m.foodimgid
    WHERE b.branchguid = $1 AND m.menucardid = $2
$$;

CREATE FUNCTION dbo.sp_r_getMenuCardByBranchGuid(branchguid uuid)
RETURNS TABLE (menucardid int, parentmenucardid int, menuitemcode text, menucarddescript text,
    menucarddescriptshort text, price numeric, price2 numeric, issubmenu boolean, levelno int, issoldout boolean,
    isspecial boolean, isactive boolean, ord int, kitchenid int, foodimgbranchid int, foodimgid int)
LANGUAGE sql AS $$
    SELECT m.menucardid, m.parentmenucardid, m.menuitemcode, m.menucarddescript, m.menucarddescriptshort,
        m.price, m.price2, m.issubmenu, m.levelno, m.issoldout, m.isspecial, m.isactive, m.ord, m.kitchenid,
        m.foodimgbranchid, m.foodimgid
    FROM dbo.menucard m JOIN dbo.branch b ON b.branchid = m.branchid
    WHERE b.branchguid = $1 ORDER BY m.levelno, m.ord
$$;

CREATE FUNCTION dbo.sp_w_insMenuCardItem(branchguid uuid, parentmenucardid int, menuitemcode text,
    menucarddescript text, menucarddescriptshort text, price numeric, price2 numeric, issubmenu boolean,
    levelno int, issoldout boolean, isspecial boolean, isactive boolean, ord int, kitchenid int, foodimg bytea,
    imagename text DEFAULT NULL, createdby text DEFAULT NULL,
    OUT foodimgbranchid int, OUT foodimgid int, OUT menucardid int, OUT lastchanged bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    SELECT b.branchid INTO foodimgbranchid FROM dbo.branch b WHERE b.branchguid = branchguid;
    IF foodimgbranchid IS NULL THEN
        RAISE EXCEPTION 'Unknown branch %', branchguid;
    END IF;
    IF length(foodimg) > 0 THEN
        INSERT INTO dbo.foodimg AS i (branchid, foodimg, imagename) VALUES (foodimgbranchid, foodimg, imagename)
        RETURNING i.foodimgid INTO foodimgid;
    END IF;
    INSERT INTO dbo.menucard AS m (branchid, parentmenucardid, menuitemcode, menucarddescript, menucarddescriptshort,
        price, price2, issubmenu, levelno, issoldout, isspecial, isactive, ord, kitchenid, foodimgbranchid, foodimgid, createdby)
    VALUES (foodimgbranchid, parentmenucardid, menuitemcode, menucarddescript, menucarddescriptshort,
        price, price2, issubmenu, levelno, issoldout, isspecial, isactive, ord, kitchenid,
        CASE WHEN foodimgid IS NOT NULL THEN foodimgbranchid END, foodimgid, createdby)
    RETURNING m.menucardid, m.lastchanged INTO menucardid, lastchanged;
END
$$;

-- Refuses an item of another branch, and a LastChanged that is not the row's (changed by someone
-- else). A new image replaces the item's image; without one the item keeps it.
CREATE FUNCTION dbo.sp_w_updMenuCardItem(branchguid uuid, menucardid int, menuitemcode text,
    menucarddescript text, menucarddescriptshort text, price numeric, price2 numeric, issubmenu boolean,
    levelno int, issoldout boolean, isspecial boolean, isactive boolean, ord int, kitchenid int,
    foodimgbranchid int, foodimgid int, foodimg bytea, lastchanged bytea, parentmenucardid int,
    imagename text DEFAULT NULL, modifiedby text DEFAULT NULL, OUT newfoodimgid int, OUT newlastchanged bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    item dbo.menucard;
BEGIN
    SELECT m.* INTO item FROM dbo.menucard m JOIN dbo.branch b ON b.branchid = m.branchid
    WHERE b.branchguid = branchguid AND m.menucardid = menucardid FOR UPDATE OF m;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Menu card item % is not in this branch', menucardid;
    END IF;
    IF item.lastchanged IS DISTINCT FROM lastchanged THEN
        RAISE EXCEPTION 'Menu card item % was changed by someone else', menucardid;
    END IF;
    newfoodimgid := item.foodimgid;
    IF length(foodimg) > 0 AND item.foodimgid IS NOT NULL THEN
        UPDATE dbo.foodimg i SET foodimg = foodimg, imagename = imagename WHERE i.foodimgid = item.foodimgid;
    ELSIF length(foodimg) > 0 THEN
        INSERT INTO dbo.foodimg AS i (branchid, foodimg, imagename) VALUES (item.branchid, foodimg, imagename)
        RETURNING i.foodimgid INTO newfoodimgid;
        item.foodimgbranchid := item.branchid;
    END IF;
    UPDATE dbo.menucard m SET parentmenucardid = parentmenucardid, menuitemcode = menuitemcode,
        menucarddescript = menucarddescript, menucarddescriptshort = menucarddescriptshort, price = price,
        price2 = price2, issubmenu = issubmenu, levelno = levelno, issoldout = issoldout, isspecial = isspecial,
        isactive = isactive, ord = ord, kitchenid = kitchenid, foodimgbranchid = item.foodimgbranchid,
        foodimgid = newfoodimgid, modifiedby = modifiedby, lastchanged = int8send(nextval('dbo.rowversion'))
    WHERE m.menucardid = menucardid
    RETURNING m.lastchanged INTO newlastchanged;
END
$$;

CREATE FUNCTION dbo.sp_w_delMenuCardItem(branchguid uuid, menucardid int)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM dbo.menucard m USING dbo.branch b
    WHERE b.branchid = m.branchid AND b.branchguid = $1 AND m.menucardid = $2
$$;

-- JSON of the branch's active items: all of them ('item'), the special ones or the submenu headings.
CREATE FUNCTION dbo.menucardjson(branchguid uuid, kind text)
RETURNS TABLE (jsonresult text, pathandfile text)
LANGUAGE sql AS $$
    SELECT coalesce((SELECT json_agg(i)::text FROM (
            SELECT m.menucardid, m.parentmenucardid, m.menuitemcode, m.menucarddescript, m.menucarddescriptshort,
                m.price, m.issubmenu, m.levelno, m.issoldout, m.isspecial
            FROM dbo.menucard m
            WHERE m.branchid = b.branchid AND m.isactive
                AND ($2 = 'item' OR ($2 = 'special' AND m.isspecial) OR ($2 = 'heading' AND m.issubmenu))
            ORDER BY m.levelno, m.ord) i), '[]'),
        rtrim(b.companyfilepath, '/') || '/' || b.menufilename
    FROM dbo.branch b WHERE b.branchguid = $1
$$;

CREATE FUNCTION dbo.sp_r_getMenuCardJSON(branchguid uuid)
RETURNS TABLE (jsonresult text, pathandfile text)
LANGUAGE sql AS $$ SELECT * FROM dbo.menucardjson($1, 'item') $$;

CREATE FUNCTION dbo.sp_r_getMenuCardSpecialJSON(branchguid uuid)
RETURNS TABLE (jsonresult text, pathandfile text)
LANGUAGE sql AS $$ SELECT * FROM dbo.menucardjson($1, 'special') $$;

CREATE FUNCTION dbo.sp_r_getMenuCardHeadingJSON(branchguid uuid)
RETURNS TABLE (jsonresult text, pathandfile text)
LANGUAGE sql AS $$ SELECT * FROM dbo.menucardjson($1, 'heading') $$;

-- Passwords and sessions

CREATE FUNCTION int_uset.sp_w_updResetPassword(logname text, logid int, lu text, password bytea, hash bytea,
    modifiedon timestamp, modifiedby text, OUT lstatus int, OUT loguid int, OUT loglevel int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE int_uset.users u SET password = password, hash = hash, modifiedon = modifiedon, modifiedby = modifiedby,
        lastchanged = int8send(nextval('dbo.rowversion'))
    WHERE u.loginname = logname AND u.userid = logid
    RETURNING 1, u.userid, coalesce(u.usertype, 0) INTO lstatus, loguid, loglevel;
    IF NOT FOUND THEN
        SELECT 0, 0, 0 INTO lstatus, loguid, loglevel;
    END IF;
END
$$;

CREATE FUNCTION int_uset.sp_w_updChangePassword(logname text, logid int, lu text, pw bytea, password bytea,
    hash bytea, iid int, modifiedon timestamp, modifiedby text, OUT lstatus int, OUT loguid int, OUT loglevel int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    SELECT 0, 0, 0 INTO lstatus, loguid, loglevel;
    IF EXISTS (SELECT 1 FROM int_uset.users u WHERE u.loginname = logname AND u.userid = logid AND u.password = pw) THEN
        SELECT r.lstatus, r.loguid, r.loglevel INTO lstatus, loguid, loglevel
        FROM int_uset.sp_w_updResetPassword(logname, logid, lu, password, hash, modifiedon, modifiedby) r;
    END IF;
END
$$;

CREATE FUNCTION int_uset.sp_w_updKillSession(loginname text, OUT errno int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE int_uset.sessions s SET loggedoff = now() FROM int_uset.users u
    WHERE u.userid = s.userid AND u.loginname = loginname AND s.loggedoff IS NULL;
    errno := CASE WHEN FOUND THEN 0 ELSE 1 END;
END
$$;

CREATE FUNCTION int_uset.sp_r_getRunningSessions()
RETURNS TABLE (userid int, loginname text, displayname text, isactive boolean, sessionno int, loggedon timestamp)
LANGUAGE sql AS $$
    SELECT u.userid, u.loginname, u.displayname, u.isactive, s.sessionno, s.loggedon
    FROM int_uset.sessions s JOIN int_uset.users u ON u.userid = s.userid
    WHERE s.loggedoff IS NULL ORDER BY s.sessionno
$$;

-- Roles and menus

-- The roles a login may see: none ranked above its own best rank (1 is the highest).
CREATE FUNCTION int_uset.sp_r_getRoles(loginname text)
RETURNS TABLE (roleid int, name text, rank int, roletype int, lastchanged bytea)
LANGUAGE sql AS $$
    SELECT r.roleid, r.name, r.rank, r.roletype, r.lastchanged FROM int_uset.roles r
    WHERE r.rank >= (SELECT min(x.rank) FROM int_uset.roles x
        JOIN int_uset.userroles ur ON ur.roleid = x.roleid JOIN int_uset.users u ON u.userid = ur.userid
        WHERE u.loginname = $1)
    ORDER BY r.rank
$$;

CREATE FUNCTION int_uset.sp_r_getRolesByUser(userid int)
RETURNS TABLE (roleid int, name text, rank int, roletype int, lastchanged bytea)
LANGUAGE sql AS $$
    SELECT r.roleid, r.name, r.rank, r.roletype, r.lastchanged
    FROM int_uset.roles r JOIN int_uset.userroles ur ON ur.roleid = r.roleid
    WHERE ur.userid = $1 ORDER BY r.rank
$$;

CREATE FUNCTION int_uset.sp_w_insRole(name text, roletype int, createdon timestamp, createdby text,
    OUT roleid int, OUT rank int, OUT lastchanged bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO int_uset.roles AS r (name, rank, roletype, createdon, createdby)
    VALUES (name, (SELECT coalesce(max(x.rank), 0) + 1 FROM int_uset.roles x), roletype, createdon, createdby)
    RETURNING r.roleid, r.rank, r.lastchanged INTO roleid, rank, lastchanged;
END
$$;

CREATE FUNCTION int_uset.sp_r_getRoleLevelList()
RETURNS TABLE (rolelevelid int, descript text)
LANGUAGE sql AS $$
    SELECT l.rolelevelid, l.descript FROM int_uset.rolelevel l ORDER BY l.rolelevelid
$$;

-- The menus of the login's roles.
CREATE FUNCTION int_uset.sp_w_getMenu(loginname text)
RETURNS SETOF int_uset.menus
LANGUAGE sql AS $$
    SELECT m.* FROM int_uset.menus m
    WHERE m.menuid IN (SELECT mr.menuid FROM int_uset.menuroles mr
        JOIN int_uset.userroles ur ON ur.roleid = mr.roleid JOIN int_uset.users u ON u.userid = ur.userid
        WHERE u.loginname = $1)
    ORDER BY m.menulevel, m.ord
$$;

CREATE FUNCTION int_uset.sp_w_getMenuRole(loginname text, roleid2edit int)
RETURNS TABLE (menuid text, menuparentid text, menutitle text, issubmenu boolean, isactive boolean)
LANGUAGE sql AS $$
    SELECT m.menuid, m.menuparentid, m.menutitle, m.issubmenu,
        EXISTS (SELECT 1 FROM int_uset.menuroles mr WHERE mr.menuid = m.menuid AND mr.roleid = $2)
    FROM int_uset.sp_w_getMenu($1) m
$$;

CREATE FUNCTION int_uset.sp_w_insMenuRole(menuid text, roleid int, createdby text)
RETURNS void
LANGUAGE sql AS $$
    INSERT INTO int_uset.menuroles (menuid, roleid, createdby) VALUES ($1, $2, $3)
$$;

CREATE FUNCTION int_uset.sp_w_delMenuRole(menuid text, roleid int)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM int_uset.menuroles mr WHERE mr.menuid = $1 AND mr.roleid = $2
$$;

-- Users

CREATE TYPE int_uset.userrow AS (userid int, loginname text, firstname text, lastname text, displayname text,
    usertype int, isactive boolean, lastchanged bytea);

CREATE FUNCTION int_uset.sp_r_getUser(userid int)
RETURNS SETOF int_uset.userrow
LANGUAGE sql AS $$
    SELECT u.userid, u.loginname, u.firstname, u.lastname, u.displayname, u.usertype, u.isactive, u.lastchanged
    FROM int_uset.users u WHERE u.userid = $1
$$;

-- All users, for a known login.
CREATE FUNCTION int_uset.sp_r_getUserList(loginname text)
RETURNS SETOF int_uset.userrow
LANGUAGE sql AS $$
    SELECT u.userid, u.loginname, u.firstname, u.lastname, u.displayname, u.usertype, u.isactive, u.lastchanged
    FROM int_uset.users u
    WHERE EXISTS (SELECT 1 FROM int_uset.users x WHERE x.loginname = $1) ORDER BY u.loginname
$$;

CREATE FUNCTION int_uset.sp_w_insUser(loginname text, firstname text, lastname text, displayname text,
    isactive boolean, usertype int, createdon timestamp, createdby text, OUT userid int, OUT lastchanged bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO int_uset.users AS u (loginname, firstname, lastname, displayname, isactive, usertype, createdon, createdby)
    VALUES (loginname, firstname, lastname, displayname, isactive, usertype, createdon, createdby)
    RETURNING u.userid, u.lastchanged INTO userid, lastchanged;
END
$$;

CREATE FUNCTION int_uset.sp_w_updUser(userid int, loginname text, firstname text, lastname text, displayname text,
    isactive boolean, usertype int, modifiedon timestamp, modifiedby text, INOUT lastchanged bytea)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE int_uset.users u SET loginname = loginname, firstname = firstname, lastname = lastname,
        displayname = displayname, isactive = isactive, usertype = usertype, modifiedon = modifiedon,
        modifiedby = modifiedby, lastchanged = int8send(nextval('dbo.rowversion'))
    WHERE u.userid = userid AND u.lastchanged = lastchanged
    RETURNING u.lastchanged INTO lastchanged;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'User % was changed or removed by someone else', userid;
    END IF;
END
$$;

CREATE FUNCTION int_uset.sp_r_getUserRoles(userid int)
RETURNS TABLE (roleid int)
LANGUAGE sql AS $$
    SELECT ur.roleid FROM int_uset.userroles ur WHERE ur.userid = $1 ORDER BY ur.roleid
$$;

-- LoginName is who grants the role; granting it twice violates the primary key.
CREATE FUNCTION int_uset.sp_w_insUserRole(userid int, roleid int, loginname text)
RETURNS void
LANGUAGE sql AS $$
    INSERT INTO int_uset.userroles (userid, roleid, createdby) VALUES ($1, $2, $3)
$$;
