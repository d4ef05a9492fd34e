CREATE TABLE Signatures (
	IPAddress TEXT,
	SignTime DATETIME,
	SignatureData TEXT,
	SignaturePicture BLOB
);
