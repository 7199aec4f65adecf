-- MelraBex database: the queue of records to post, the attachments saved from them and the log
-- of the utility's SOAP replies. Safe to load again.

CREATE TABLE IF NOT EXISTS sendpkt_ws (
    slno INT AUTO_INCREMENT PRIMARY KEY,
    cafid VARCHAR(100),
    spname VARCHAR(100),
    siteurl VARCHAR(500),
    transid VARCHAR(100),
    wsfilename TEXT,
    attachedfilename TEXT,
    servicemethod VARCHAR(100),
    headers TEXT,
    recid VARCHAR(100),
    filePath VARCHAR(500),
    -- Set when sp_sendpkt_ws hands the record out, so it is handed out once.
    batch CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS attachments (
    id INT AUTO_INCREMENT PRIMARY KEY,
    caf_id VARCHAR(100),
    transid VARCHAR(100),
    file_value LONGTEXT,
    file_name VARCHAR(500),
    file_type VARCHAR(100),
    file_size BIGINT,
    attached_filename VARCHAR(500),
    created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS WSLog (
    id INT AUTO_INCREMENT PRIMARY KEY,
    transid VARCHAR(100),
    cafno VARCHAR(500),
    sendto VARCHAR(100),
    status VARCHAR(100),
    frm VARCHAR(20),
    created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE OR REPLACE PROCEDURE sp_sendpkt_ws()
BEGIN
    DECLARE v_batch CHAR(36) DEFAULT UUID();
    UPDATE sendpkt_ws SET batch = v_batch WHERE batch IS NULL;
    SELECT slno, cafid, spname, siteurl, transid, wsfilename, attachedfilename, servicemethod, headers, recid, filePath
    FROM sendpkt_ws WHERE batch = v_batch ORDER BY slno;
END //

CREATE OR REPLACE PROCEDURE SP_AttachmentSend(IN caf_id VARCHAR(100), IN transid VARCHAR(100), IN file_value LONGTEXT,
    IN file_name VARCHAR(500), IN file_type VARCHAR(100), IN file_size BIGINT, IN attached_filename VARCHAR(500))
BEGIN
    INSERT INTO attachments (caf_id, transid, file_value, file_name, file_type, file_size, attached_filename)
    VALUES (caf_id, transid, file_value, file_name, file_type, file_size, attached_filename);
END //

CREATE OR REPLACE PROCEDURE SP_GALLARO_Response(IN transid VARCHAR(100), IN cafno VARCHAR(500), IN sendto VARCHAR(100),
    IN status VARCHAR(100), IN frm VARCHAR(20))
BEGIN
    INSERT INTO WSLog (transid, cafno, sendto, status, frm) VALUES (transid, cafno, sendto, status, frm);
END //

DELIMITER ;
