-- The table that sqlreport writes into (its "table" attribute names it: table="EP_REPORT" for this one).
-- One row per report item; every value arrives as text, the date in its default string form.
CREATE TABLE EP_REPORT (
	MAPFILE VARCHAR(255),
	SOURCENAME VARCHAR(255),
	DESTNAME VARCHAR(255),
	INPUT VARCHAR(255),
	OUTPUT VARCHAR(255),
	PROCESSDATETIME VARCHAR(255)
);
