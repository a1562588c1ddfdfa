-- Example data: one link to the platform stand-in (port 9000, this terminal's identity), two
-- buildings and their meters, whose values come from values.txt through the gateway stand-in.
INSERT INTO JNlink(id, CertThumbprint, IP, Port) VALUES (1, 'F2816D930AA157C4BB7A025BADDD01ACEB210721', '127.0.0.1', 9000);
INSERT INTO JNDevice(id, linkid, buildingId, nodeId) VALUES (1, 1, '370102B001', 'N001');
INSERT INTO JNDevice(id, linkid, buildingId, nodeId) VALUES (2, 1, '370102B002', 'N002');
INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (1, 'B001.Electricity', '01000');
INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (1, 'B001.Water', '02000');
INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (2, 'B002.Electricity', '01000');
INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (2, 'B002.Water', '02000');
INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (2, 'B002.Gas', '03000');
