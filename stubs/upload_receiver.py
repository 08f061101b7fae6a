#!/usr/bin/env python3
"""Stand-in for the browser uploader's destination: a small HTTP receiver on 127.0.0.1.

Usage: upload_receiver.py PORT
Each POST with a multipart/form-data body is answered with one line per part it holds:
its field name, file name and byte count, as parsed from what arrived.
"""
import re, sys
from http.server import BaseHTTPRequestHandler, HTTPServer


def parts(body, boundary):
    for part in body.split(b"--" + boundary)[1:]:
        if part.startswith(b"--"):
            break
        head, _, data = part[2:].partition(b"\r\n\r\n")
        disposition = head.decode("utf-8", "replace")
        name = re.search(r'\bname="([^"]*)"', disposition)
        filename = re.search(r'\bfilename="([^"]*)"', disposition)
        yield (name.group(1) if name else "", filename.group(1) if filename else "",
               len(data[:-2] if data.endswith(b"\r\n") else data))


class Receiver(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        boundary = re.search(r"boundary=(\S+)", self.headers.get("Content-Type", ""))
        if not boundary:
            self.send_error(400, "multipart/form-data expected")
            return
        reply = "".join("name=%s filename=%s bytes=%d\n" % p for p in parts(body, boundary.group(1).encode()))
        data = reply.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Receiver).serve_forever()
