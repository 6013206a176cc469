-- Sample weather database: daily refET (inches) and windRun for the stations of stations.csv,
-- 1 to 15 June 2004; jday is the day of the year less one. Station E has no row for jday 160.
CREATE TABLE weather (station TEXT, year INTEGER, jday INTEGER, refET REAL, windRun REAL);
WITH RECURSIVE d(jday) AS (SELECT 152 UNION ALL SELECT jday + 1 FROM d WHERE jday < 166),
s(station, base, wind) AS (VALUES ('A', 0.20, 80), ('B', 0.22, 95), ('C', 0.18, 70), ('D', 0.24, 110), ('E', 0.21, 90))
INSERT INTO weather SELECT station, 2004, jday, base + 0.004 * (jday - 152), wind + 5 * (jday % 3) FROM d, s;
DELETE FROM weather WHERE station = 'E' AND jday = 160;
