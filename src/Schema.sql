-- The tables and columns that Batch_EOD's queries name, for PostgreSQL.
-- The code writes both dbo.TABLE and the bare name: the database's search_path puts dbo first.
CREATE SCHEMA dbo;

CREATE TABLE dbo.XCARRIER_SUPPLIER_BATCH_SHIPMENTS (
    SCANNEDBATCHID varchar,
    REQUESTNO varchar,
    MATERIALID varchar,
    SHIPTOADDRESSLINE3 varchar,
    QTY numeric,
    SHIPDATE timestamp,
    STATUS varchar,
    ECS_SHIPPINGNO varchar,
    TRACKING_NO varchar,
    HTSCODE varchar
);

CREATE TABLE dbo.XCARRIER_SUPPLIER_SHIPMENTS (
    SHIPPING_NUM varchar,
    DELIVERY_NUM varchar,
    TRACKING_NUMBER varchar,
    MANIFEST_ID varchar,
    MANIFEST_DATETIME timestamp,
    SHIP_DATE timestamp,
    SHIPMENT_STATUS varchar,
    LATITUDE varchar
);

CREATE TABLE dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER (
    HANDLING_UNIT varchar,
    SHIPPING_NUM varchar,
    TRACKING_NUM varchar
);

CREATE TABLE dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER (
    HANDLING_UNIT varchar,
    ITEMNUM varchar,
    PRODUCT_NUM varchar,
    ITEM_DESCRIPTION varchar,
    PARTIAL_QUANTITY numeric,
    SERIAL_NUM varchar
);

CREATE TABLE dbo.XCARRIER_EDI_BATCH_STANDARD (
    BATCHNO varchar,
    PONO varchar,
    INVOICENO varchar,
    ITEMNO varchar,
    LINE_NO varchar,
    QUANTITY numeric,
    TRACKINGNO varchar,
    PISTATUS varchar
);
