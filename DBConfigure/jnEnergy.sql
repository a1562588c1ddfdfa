-- Schema of jnEnergy.db, the configuration that DBConfigureHelper reads:
--   sqlite3 jnEnergy.db < jnEnergy.sql
CREATE TABLE IF NOT EXISTS JNlink (
    id INTEGER PRIMARY KEY,
    CertThumbprint TEXT NOT NULL,
    IP TEXT NOT NULL,
    Port INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS JNDevice (
    id INTEGER PRIMARY KEY,
    linkid INTEGER NOT NULL REFERENCES JNlink(id),
    buildingId TEXT NOT NULL,
    nodeId TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS JNPoint (
    deviceid INTEGER NOT NULL REFERENCES JNDevice(id),
    tagId TEXT NOT NULL,
    energyItemCode TEXT NOT NULL
);
