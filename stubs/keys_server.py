#!/usr/bin/env python3
"""Stand-in for the sign-in service that hands out AWS keys (a plain stand-in, not the real service).

Usage: keys_server.py PORT NAME PASSWORD ACCESS_KEY SECRET_KEY
POST /getKeys/NAME/PASSWORD answers "ACCESS_KEY,SECRET_KEY" for the configured name and
password, and "Failed" for any other.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

port, name, password, access, secret = sys.argv[1:6]


class Keys(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", 0)))
        ok = self.path == "/getKeys/%s/%s" % (name, password)
        data = ("%s,%s" % (access, secret) if ok else "Failed").encode()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", int(port)), Keys).serve_forever()
