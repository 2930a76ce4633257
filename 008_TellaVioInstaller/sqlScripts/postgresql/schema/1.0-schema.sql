-- TellaVio PostgreSQL schema, version 1.0: the tables and views that the repositories
-- (011_TellaVioRepository) name. Statements are separated by one blank line, as the
-- installer's DatabaseInstaller splits them.
CREATE TABLE company (
  id bigserial PRIMARY KEY,
  name text NOT NULL
);

CREATE TABLE applicationsetting (
  id bigserial PRIMARY KEY,
  version text,
  type text,
  licensekey text,
  company text,
  lastrfidserialnumber bigint NOT NULL DEFAULT 1,
  temperatureformat text,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  usemeters boolean NOT NULL DEFAULT false,
  assetdisplaycolumns text,
  vtagpopupdisplayrows text,
  cmdmaprefresh integer NOT NULL DEFAULT 0,
  cmdactivetimeout integer NOT NULL DEFAULT 0,
  cmdmappinzoominenabled boolean NOT NULL DEFAULT false,
  cmdmappindisplacepixels integer NOT NULL DEFAULT 0,
  eventtrim integer NOT NULL DEFAULT 30,
  alarmtrim integer NOT NULL DEFAULT 180,
  sensorreadingtrim integer NOT NULL DEFAULT 30,
  locationhistorytrim integer NOT NULL DEFAULT 0,
  commandtrim integer NOT NULL DEFAULT 365,
  sensorstattrim integer NOT NULL DEFAULT 300,
  audittrim integer NOT NULL DEFAULT 0,
  auditenabled boolean NOT NULL DEFAULT false,
  smtpemailenablessl boolean NOT NULL DEFAULT false,
  smtpemailfrom text,
  smtpemailhost text,
  smtpemailpassword text,
  smtpemailport integer NOT NULL DEFAULT 25,
  smtpemailto text,
  smtpemailusername text,
  emailmethod text,
  emailcloudusername text,
  emailcloudpassword text,
  dateformat text,
  vtagpositionreportingmode text,
  alarmunassociatedassets boolean NOT NULL DEFAULT false,
  vtaggpsserveraddress text,
  vtaggpsserverport integer NOT NULL DEFAULT 0,
  vtaggpsserverusername text,
  vtaggpsserverpassword text,
  automaticallyserializeassetname boolean NOT NULL DEFAULT false,
  assetnameserialprefix text,
  assetnameseriallength integer NOT NULL DEFAULT 5,
  currentassetnameserial integer NOT NULL DEFAULT 1,
  twofactorauthenabled boolean NOT NULL DEFAULT false,
  authenticationserver text,
  authenticationserverusesjwt boolean NOT NULL DEFAULT false,
  introspectthumbprint text,
  mqttenabled boolean NOT NULL DEFAULT false,
  webclientid text,
  webclientsecret text,
  mobileclientid text,
  mobileclientsecret text,
  webclientuselocalstorage boolean NOT NULL DEFAULT false,
  enableassetunseen boolean NOT NULL DEFAULT false,
  enableglobaleventmessages boolean NOT NULL DEFAULT false,
  enableglobalalarmmessages boolean NOT NULL DEFAULT false,
  enableglobalgatewaymessages boolean NOT NULL DEFAULT false,
  enableglobalsensorreadingmessages boolean NOT NULL DEFAULT false,
  enableglobaltagmovementmessages boolean NOT NULL DEFAULT false,
  enableglobaltagobservationmessages boolean NOT NULL DEFAULT false,
  updatelastinventoriedformovedassets boolean NOT NULL DEFAULT false,
  fixedtagsmovetodiffmap boolean NOT NULL DEFAULT false,
  defaultcheckinlocationid bigint,
  defaultcheckoutlocationid bigint
);

CREATE TABLE sysuser (
  id bigserial PRIMARY KEY,
  firstname text,
  lastname text,
  phone text,
  email text,
  cardid text,
  username text NOT NULL,
  password text,
  rfidtag text,
  usertype text,
  verificationcode text,
  verificationcodecreated timestamptz,
  verificationattempts integer,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  companyid bigint
);

CREATE TABLE clientapp (
  id bigserial PRIMARY KEY,
  clientid text NOT NULL,
  granttype text,
  secret text,
  allowrefreshtokens boolean NOT NULL DEFAULT false,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE session (
  id bigserial PRIMARY KEY,
  ticketid text NOT NULL,
  name text,
  staysignedin boolean NOT NULL DEFAULT false,
  isuser boolean NOT NULL DEFAULT true,
  renewable boolean NOT NULL DEFAULT true,
  lastmodified timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE location (
  id bigserial PRIMARY KEY,
  name text NOT NULL,
  site text,
  building text,
  floor text,
  room text,
  description text,
  rfidtag text,
  lastinventoried timestamptz,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  companyid bigint
);

CREATE TABLE asset (
  id bigserial PRIMARY KEY,
  name text NOT NULL,
  description text,
  rfidtag text,
  assettype text,
  departmentcode text,
  maxunseentime integer,
  unseennotified boolean,
  lastobservedlocation text,
  lastobservedtime timestamptz,
  checkinstatus text,
  checkedoutto text,
  additionalinformation text,
  disposalstatus text,
  disposalmethod text,
  disposaldate timestamptz,
  disposaldestination text,
  maintenancestartdate timestamptz,
  maintenancesingledate timestamptz,
  nextmaintenance timestamptz,
  lastmaintenance timestamptz,
  date1 timestamptz,
  date2 timestamptz,
  date3 timestamptz,
  date4 timestamptz,
  date5 timestamptz,
  listvalue1 text,
  listvalue2 text,
  listvalue3 text,
  listvalue4 text,
  listvalue5 text,
  text1 text,
  text2 text,
  text3 text,
  text4 text,
  text5 text,
  text6 text,
  text7 text,
  text8 text,
  text9 text,
  text10 text,
  text11 text,
  text12 text,
  text13 text,
  text14 text,
  text15 text,
  text16 text,
  text17 text,
  text18 text,
  text19 text,
  text20 text,
  maintenancemethod text,
  assetparentid bigint,
  assetchildcount integer,
  maintenanceintervalmonths integer,
  vtaggpsdeviceid text,
  vtaggpsappkey text,
  deviceregistered boolean,
  vtagid text,
  vtagx double precision,
  vtagy double precision,
  vtagz integer,
  vtagpositiontype text,
  vtagaccelsensor text,
  vtagboxx double precision,
  vtagboxy double precision,
  vtagboxwidth double precision,
  vtagboxheight double precision,
  vtagalgorithmtype text,
  vtaglastseen timestamptz,
  vtaglastmoved timestamptz,
  batterylevel double precision,
  nearestfixed text,
  latitude double precision,
  longitude double precision,
  numberofsatellites integer,
  lastgpsfix timestamptz,
  vtagtype text,
  gpsaccuracy double precision,
  parentvtag text,
  missedsatellitefixes integer,
  locationid bigint,
  sensorreadinghistoryid bigint,
  alertingactionid bigint,
  sensorstatshistoryid bigint,
  readerid bigint,
  filedataid bigint,
  lastinventoried timestamptz,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  companyid bigint
);

CREATE TABLE employee (
  id bigserial PRIMARY KEY,
  firstname text,
  lastname text,
  email text,
  phone text,
  rfidtag text,
  vtagid text,
  locationid bigint,
  lastseen timestamptz,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  companyid bigint
);

CREATE TABLE alertingaction (
  id bigserial PRIMARY KEY,
  name text NOT NULL,
  adminpopupalert boolean NOT NULL DEFAULT false,
  checkin boolean NOT NULL DEFAULT false,
  checkout boolean NOT NULL DEFAULT false,
  logalarm boolean NOT NULL DEFAULT false,
  onlyifcheckedin boolean NOT NULL DEFAULT false,
  autoack boolean NOT NULL DEFAULT false,
  pluginactions text,
  changelocation boolean NOT NULL DEFAULT false,
  smtpemail boolean,
  gpo1 boolean NOT NULL DEFAULT false,
  gpo1state boolean NOT NULL DEFAULT false,
  gpo1seconds integer NOT NULL DEFAULT 0,
  gpo2 boolean NOT NULL DEFAULT false,
  gpo2state boolean NOT NULL DEFAULT false,
  gpo2seconds integer NOT NULL DEFAULT 0,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE alarm (
  id bigserial PRIMARY KEY,
  alarmtime timestamptz NOT NULL DEFAULT now(),
  rfidtag text,
  vtagid text,
  readername text,
  readerlocation text,
  assetname text,
  assetdescription text,
  alertingactionname text,
  eventtype text,
  thresholdtype text,
  eventdetails text,
  antennanumber integer,
  rssi integer,
  popuprequested boolean NOT NULL DEFAULT false,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE alarmack (
  id bigserial PRIMARY KEY,
  acktime timestamptz NOT NULL DEFAULT now(),
  name text,
  tag text,
  eventtype text,
  thresholdtype text,
  assetname text,
  assetdescription text,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE event (
  id bigserial PRIMARY KEY,
  eventtime timestamptz NOT NULL DEFAULT now(),
  rfidtag text,
  vtagid text,
  readername text,
  readerlocation text,
  assetname text,
  assetdescription text,
  eventtype text,
  thresholdtype text,
  eventdetails text,
  antennanumber integer,
  rssi integer,
  locationname text,
  companyid bigint
);

CREATE TABLE audit (
  id bigserial PRIMARY KEY,
  eventtime timestamptz NOT NULL DEFAULT now(),
  username text,
  action text,
  recordtype text,
  recordid text,
  name text,
  description text,
  rfidtag text,
  vtagid text,
  vtaggpsdeviceid text,
  assettype text,
  departmentcode text,
  lastobservedlocation text,
  lastobservedtime timestamptz,
  date1 timestamptz,
  date2 timestamptz,
  date3 timestamptz,
  date4 timestamptz,
  date5 timestamptz,
  listvalue1 text,
  listvalue2 text,
  listvalue3 text,
  listvalue4 text,
  listvalue5 text,
  text1 text,
  text2 text,
  text3 text,
  text4 text,
  text5 text,
  text6 text,
  text7 text,
  text8 text,
  text9 text,
  text10 text,
  text11 text,
  text12 text,
  text13 text,
  text14 text,
  text15 text,
  text16 text,
  text17 text,
  text18 text,
  text19 text,
  text20 text,
  companyid bigint
);

CREATE TABLE checkouthistory (
  id bigserial PRIMARY KEY,
  checkinstatus text,
  individual text,
  transactiontime timestamptz DEFAULT now(),
  assetid bigint,
  locationid bigint,
  companyid bigint
);

CREATE TABLE locationhistory (
  id bigserial PRIMARY KEY,
  timeseen timestamptz DEFAULT now(),
  timeleft timestamptz,
  assetid bigint,
  locationid bigint,
  companyid bigint
);

CREATE TABLE employeelocationhistory (
  id bigserial PRIMARY KEY,
  timeseen timestamptz DEFAULT now(),
  timeleft timestamptz,
  employeeid bigint,
  locationid bigint,
  companyid bigint
);

CREATE TABLE gpslocationhistory (
  id bigserial PRIMARY KEY,
  timeseen timestamptz DEFAULT now(),
  assetid bigint,
  latitude double precision,
  longitude double precision,
  movement boolean NOT NULL DEFAULT false,
  companyid bigint
);

CREATE TABLE maintenancehistory (
  id bigserial PRIMARY KEY,
  whenperformed timestamptz,
  actionperformed text,
  notes text,
  performedby text,
  regularmaintenance boolean,
  assetid bigint,
  companyid bigint
);

CREATE TABLE customfield (
  id bigserial PRIMARY KEY,
  name text NOT NULL UNIQUE,
  value text,
  display boolean NOT NULL DEFAULT false,
  displayindex smallint NOT NULL DEFAULT 0,
  uieditable boolean NOT NULL DEFAULT false,
  handhelddisplay boolean NOT NULL DEFAULT false,
  handheldvalue text,
  handhelddisplayindex smallint NOT NULL DEFAULT 0,
  datatype text
);

CREATE TABLE customfieldvalue (
  id bigserial PRIMARY KEY,
  value text,
  displayindex smallint NOT NULL DEFAULT 0,
  customfieldname text NOT NULL
);

CREATE TABLE filedata (
  id bigserial PRIMARY KEY,
  data text,
  companyid bigint
);

CREATE TABLE mapsite (
  id bigserial PRIMARY KEY,
  name text,
  originx double precision,
  originy double precision,
  companyid bigint
);

CREATE TABLE maparea (
  id bigserial PRIMARY KEY,
  floorlevel integer,
  name text,
  pixelspermeter double precision,
  mapsiteid bigint,
  filedataid bigint,
  imagewidth integer,
  imageheight integer,
  geo1pixelsx double precision,
  geo1pixelsy double precision,
  geo1latitude double precision,
  geo1longitude double precision,
  geo2pixelsx double precision,
  geo2pixelsy double precision,
  geo2latitude double precision,
  geo2longitude double precision,
  companyid bigint
);

CREATE TABLE plugin (
  id bigserial PRIMARY KEY,
  name text,
  description text,
  filedataid bigint,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE mqttclient (
  id bigserial PRIMARY KEY,
  username text NOT NULL,
  password text,
  accesstagobservations boolean NOT NULL DEFAULT false,
  accessgatewaymessages boolean NOT NULL DEFAULT false,
  accesstagmovements boolean NOT NULL DEFAULT false,
  accessevents boolean NOT NULL DEFAULT false,
  accessalarms boolean NOT NULL DEFAULT false,
  accessvtagsensors boolean NOT NULL DEFAULT false,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE reader (
  id bigserial PRIMARY KEY,
  name text,
  readermodel text,
  radsmodeenabled boolean,
  ipaddress text,
  port text,
  username text,
  password text,
  devicesettings text,
  connectionstatus text,
  usewithservice text,
  vtagx double precision,
  vtagy double precision,
  vtagz integer,
  vtaggpsgatewayid text,
  locationid bigint,
  assetmovedalertingactionid bigint,
  securityindicationalertingactionid bigint,
  lowbatteryalertingactionid bigint,
  sensorthresholdalertingactionid bigint,
  innerdirectionalertingactionid bigint,
  outerdirectionalertingactionid bigint,
  readerdisconnectedalertingactionid bigint,
  mapsiteid bigint,
  deviceregistered boolean,
  physicalid text,
  mqttcontroltopic text,
  lastseen timestamptz,
  lastmodifiedby text,
  lastmodified timestamptz DEFAULT now(),
  companyid bigint
);

CREATE TABLE antenna (
  id bigserial PRIMARY KEY,
  number integer,
  alertingactionid bigint,
  locationid bigint,
  readerid bigint,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE scanner (
  id bigserial PRIMARY KEY,
  deviceid text NOT NULL,
  inactive boolean,
  companyname text,
  description text,
  lastseen timestamptz,
  companyid bigint
);

CREATE TABLE fixedvtag (
  id bigserial PRIMARY KEY,
  name text,
  vtagid text,
  vtagx double precision,
  vtagy double precision,
  vtagz integer,
  vtagtype text,
  vtagpositiontype text,
  vtaglastseen timestamptz,
  batterylevel double precision,
  readerid bigint,
  locationid bigint,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE sensorreading (
  id bigserial PRIMARY KEY,
  vtagid text,
  name text,
  created timestamptz NOT NULL DEFAULT now(),
  sourcedistancehops text,
  ttl integer,
  minimumtemperaturedegc double precision,
  maximumtemperaturedegc double precision,
  batteryvolts double precision,
  x double precision,
  y double precision,
  z integer,
  locationconfidence text,
  maximumaccelerationg double precision,
  latitude double precision,
  longitude double precision,
  altitude double precision,
  numberofsatellites integer,
  lastgpsfix timestamptz,
  gpsaccuracy double precision,
  vtagtype text,
  parentvtag text,
  companyid bigint
);

CREATE TABLE sensorstat (
  id bigserial PRIMARY KEY,
  vtagid text,
  created timestamptz NOT NULL DEFAULT now(),
  sequencenumber integer,
  sourcedistancehops text,
  ttl integer,
  numneighbors integer,
  numactiveneighbors integer,
  totalerrors integer,
  lasterror integer,
  bestneighbor text,
  bestneighborrssidbm integer,
  minqueue integer,
  maxqueue integer,
  avgqueue integer,
  processedpackets integer,
  alarmcount integer,
  firmwareversion integer,
  movementtriggers integer,
  positionreportingmode text,
  suspecttriggers text,
  dayssincereset double precision,
  leafdroppedpackets integer,
  companyid bigint
);

CREATE TABLE queuedcommand (
  id bigserial PRIMARY KEY,
  vtagid text,
  commandtype text,
  commandtext text,
  status text,
  retrycount integer NOT NULL DEFAULT 0,
  lastattempt timestamptz,
  created timestamptz DEFAULT now(),
  reason text,
  readerid bigint,
  amsname text,
  companyid bigint
);

CREATE TABLE serverstatus (
  id bigserial PRIMARY KEY,
  name text NOT NULL,
  version text,
  servertype text,
  lastseen timestamptz NOT NULL DEFAULT now(),
  companyid bigint
);

CREATE TABLE printclient (
  id bigserial PRIMARY KEY,
  name text,
  username text,
  password text,
  machinename text,
  lastseen timestamptz,
  companyid bigint
);

CREATE TABLE printclientcompany (
  id bigserial PRIMARY KEY,
  printclientid bigint NOT NULL REFERENCES printclient(id) ON DELETE CASCADE,
  companyid bigint NOT NULL
);

CREATE TABLE template (
  id bigserial PRIMARY KEY,
  name text,
  assettemplate boolean NOT NULL DEFAULT false,
  templatetype text,
  printmethod text,
  filename text,
  usewithservice text,
  printclientid bigint,
  lastmodifiedby text,
  companyid bigint
);

CREATE TABLE printjob (
  id bigserial PRIMARY KEY,
  recordid bigint,
  tablename text,
  templateid bigint,
  generatedrfid text,
  completed boolean DEFAULT false,
  message text,
  usewithservice text,
  created timestamptz NOT NULL DEFAULT now(),
  companyid bigint
);

CREATE VIEW v_asset AS
SELECT asset.*, location.name AS locationname, location.site AS locationsite, location.building AS locationbuilding,
       location.floor AS locationfloor, location.room AS locationroom, location.description AS locationdescription
FROM asset LEFT JOIN location ON location.id = asset.locationid;

CREATE VIEW v_assetvtag AS
SELECT * FROM v_asset
WHERE (vtagid IS NOT NULL AND length(vtagid) > 0) OR (vtaggpsdeviceid IS NOT NULL AND length(vtaggpsdeviceid) > 0);

CREATE VIEW v_employee AS
SELECT employee.*, location.name AS locationname
FROM employee LEFT JOIN location ON location.id = employee.locationid;

CREATE VIEW v_reader AS
SELECT reader.*, location.name AS locationname
FROM reader LEFT JOIN location ON location.id = reader.locationid;

CREATE VIEW v_fixedvtag AS
SELECT fixedvtag.*, location.name AS locationname
FROM fixedvtag LEFT JOIN location ON location.id = fixedvtag.locationid;

CREATE VIEW v_vallevik AS
SELECT vtagid, vtagtype, vtagpositiontype, batterylevel, vtaglastseen, companyid FROM asset WHERE vtagid IS NOT NULL
UNION ALL
SELECT vtagid, vtagtype, vtagpositiontype, batterylevel, vtaglastseen, companyid FROM fixedvtag WHERE vtagid IS NOT NULL;

CREATE VIEW v_sensorreading AS
SELECT sensorreading.*, sensorreading.vtagid AS vallevikid
FROM sensorreading;

CREATE VIEW v_checkouthistory AS
SELECT checkouthistory.*, asset.name AS assetname, location.name AS locationname
FROM checkouthistory LEFT JOIN asset ON asset.id = checkouthistory.assetid
LEFT JOIN location ON location.id = checkouthistory.locationid;

CREATE VIEW v_locationhistory AS
SELECT locationhistory.*, asset.name AS assetname, asset.description AS assetdescription, location.name AS locationname
FROM locationhistory LEFT JOIN asset ON asset.id = locationhistory.assetid
LEFT JOIN location ON location.id = locationhistory.locationid;

CREATE VIEW v_employeelocationhistory AS
SELECT employeelocationhistory.*, employee.firstname AS employeefirst, employee.lastname AS employeelastname,
       employee.email AS employeeemail, location.name AS locationname
FROM employeelocationhistory LEFT JOIN employee ON employee.id = employeelocationhistory.employeeid
LEFT JOIN location ON location.id = employeelocationhistory.locationid;

CREATE VIEW v_gpslocationhistory AS
SELECT gpslocationhistory.*, asset.name AS assetname, location.name AS locationname
FROM gpslocationhistory LEFT JOIN asset ON asset.id = gpslocationhistory.assetid
LEFT JOIN location ON location.id = asset.locationid;

CREATE VIEW v_printjob AS
SELECT printjob.*, template.name AS templatename
FROM printjob LEFT JOIN template ON template.id = printjob.templateid;

CREATE VIEW v_template AS
SELECT template.*, printclient.name AS printclientname
FROM template LEFT JOIN printclient ON printclient.id = template.printclientid;
