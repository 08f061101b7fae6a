#!/usr/bin/env bash
# Starts the database stand-in and the FTP server on this machine, then the program.
# FTP_DIR is the FTP server's root (default /tmp/ftp).
cd "$(dirname "$0")"
mkdir -p "${FTP_DIR:=/tmp/ftp}"
python3 stubs/tds_server.py 14330 src/MediaDb.sql stubs/ftp.csv & db=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u uploader -P uploader -d "$FTP_DIR" -w & ftp=$!
trap 'kill $db $ftp' EXIT
sleep 1
mono src/bin/Debug/net48/Uploader.exe
