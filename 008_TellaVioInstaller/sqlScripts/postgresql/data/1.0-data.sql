-- The rows a fresh install needs: one company, the settings row with its Version (the
-- installer compares it with the script versions), a system administrator (no company,
-- full rights; change the password after the first sign-in) and the client applications
-- of ClientAppSettings. The services' client secrets are made at install time; a service signs in
-- with client credentials and works for the default company.
INSERT INTO company (name) VALUES ('Default Company');

INSERT INTO applicationsetting (version, type, company, lastrfidserialnumber, temperatureformat, dateformat, emailmethod,
  vtagpositionreportingmode, assetnameserialprefix, assetnameseriallength, currentassetnameserial, auditenabled,
  webclientid, webclientsecret, mobileclientid, mobileclientsecret, assetdisplaycolumns, lastmodifiedby)
VALUES ('1.0', 'postgresql', 'Default Company', 1, 'C', 'MM/dd/yyyy', 'SMTP',
  'EXACT', 'TV-', 5, 1, true,
  'tellavio.web', '<WEB_CLIENT_SECRET>', 'TellaVioMobile', '<MOBILE_CLIENT_SECRET>',
  'name,assetType,checkinStatus,checkedOutTo,lastObservedLocation', 'installer');

INSERT INTO sysuser (firstname, lastname, username, password, usertype, lastmodifiedby)
VALUES ('System', 'Administrator', 'admin', 'admin', 'Create, Edit, Delete', 'installer');

INSERT INTO clientapp (clientid, granttype, secret, allowrefreshtokens, companyid) VALUES
  ('tellavio.web', 'Authorization Code', '<WEB_CLIENT_SECRET>', true, NULL),
  ('TellaVioMobile', 'Resource Owner Credentials', '<MOBILE_CLIENT_SECRET>', true, NULL),
  ('AlarmMonitoringService', 'Client Credentials', md5(random()::text) || md5(random()::text), false, (SELECT id FROM company WHERE name = 'Default Company')),
  ('TellaVioHandheldSync', 'Client Credentials', md5(random()::text) || md5(random()::text), false, (SELECT id FROM company WHERE name = 'Default Company')),
  ('TellaVioRADS', 'Client Credentials', md5(random()::text) || md5(random()::text), false, (SELECT id FROM company WHERE name = 'Default Company')),
  ('TellaVioAlarmNotifier', 'Client Credentials', md5(random()::text) || md5(random()::text), false, (SELECT id FROM company WHERE name = 'Default Company'));
