#!/usr/bin/env python3
"""The tests' FTP server: Debian's pyftpdlib on 127.0.0.1 with one shared root.

Usage: ftp_server.py PORT ROOT USER:PASSWORD:PERMISSIONS...
PERMISSIONS are pyftpdlib's letters, e.g. elradfmwMT for all, elrm for making folders but no files.
"""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

authorizer = DummyAuthorizer()
for account in sys.argv[3:]:
    user, password, permissions = account.split(":")
    authorizer.add_user(user, password, sys.argv[2], perm=permissions)
FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", int(sys.argv[1])), FTPHandler).serve_forever()
