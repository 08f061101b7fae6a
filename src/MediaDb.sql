CREATE TABLE ftp (
    NameOfFtp nvarchar(100),
    server nvarchar(200),
    username nvarchar(100),
    password nvarchar(100),
    Baseurl nvarchar(200)
);
