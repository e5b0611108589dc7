-- Example rows for start.sh: one branch and its kitchens.
INSERT INTO dbo.branch (branchguid, branchname, currencysymbol, companyfilepath, menufilename)
VALUES ('0b6f5a52-7d1e-4c36-9a43-2f8e1c5d9b70', 'Harbour', '€', '/srv/harbour/', 'menu.json');
INSERT INTO dbo.kitchen (branchid, kitchendescriptshort) VALUES (1, 'Grill'), (1, 'Pastry'), (1, 'Bar');
