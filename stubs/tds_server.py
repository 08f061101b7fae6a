#!/usr/bin/env python3
"""Stand-in for SQL Server: a TDS endpoint on 127.0.0.1 that hands each SQL batch to SQLite.

Usage: tds_server.py PORT SCHEMA.sql [TABLE.csv ...]
The schema is run first; each CSV file (header row first) fills the table named after it.
Rows are returned as NVARCHAR columns; a query SQLite rejects comes back as an ERROR token.
"""
import csv, os, socketserver, sqlite3, struct, sys, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()


def ucs2(text):
    return str(text).encode("utf-16-le")


def b_varchar(text):
    return bytes([len(str(text))]) + ucs2(text)


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status=0, command=0, rows=0):
    return b"\xFD" + struct.pack("<HHQ", status, command, rows)


def prelogin_reply():
    options = [(0x00, bytes([15, 0, 0, 0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"),
               (0x03, b""), (0x04, b"\x00")]
    head, data, offset = b"", b"", len(options) * 5 + 1
    for kind, value in options:
        head += struct.pack(">BHH", kind, offset + len(data), len(value))
        data += value
    return head + b"\xFF" + data


def login_reply():
    collation = token(0xE3, b"\x07" + bytes([len(COLLATION)]) + COLLATION + b"\x00")
    ack = token(0xAD, b"\x01" + struct.pack(">I", 0x74000004) + b_varchar("tds_server") + bytes([15, 0, 0, 0]))
    return collation + ack + done()


def error(number, message):
    body = struct.pack("<iBB", number, 1, 16) + struct.pack("<H", len(message)) + ucs2(message)
    body += b_varchar("tds_server") + b_varchar("") + struct.pack("<i", 1)
    return token(0xAA, body) + done(status=0x0002)


def run_batch(payload):
    headers = struct.unpack_from("<I", payload)[0]
    sql = payload[headers:].decode("utf-16-le")
    try:
        with lock:
            cursor = db.execute(sql)
            rows = cursor.fetchall()
            db.commit()
    except sqlite3.Error as e:
        return error(50000, str(e))
    if cursor.description is None:
        return done(status=0x0010, command=0xC3, rows=max(cursor.rowcount, 0))
    names = [d[0] for d in cursor.description]
    reply = b"\x81" + struct.pack("<H", len(names))
    for name in names:
        reply += struct.pack("<IHBH", 0, 0x0009, 0xE7, 8000) + COLLATION + b_varchar(name)
    for row in rows:
        reply += b"\xD1"
        for value in row:
            data = b"" if value is None else ucs2(value)
            reply += b"\xFF\xFF" if value is None else struct.pack("<H", len(data)) + data
    return reply + done(status=0x0010, command=0xC1, rows=len(rows))


class Session(socketserver.BaseRequestHandler):
    def read(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def send(self, payload, size=4096):
        for start in range(0, max(len(payload), 1), size - 8):
            part = payload[start:start + size - 8]
            last = start + size - 8 >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        try:
            while True:
                kind, payload, status = None, b"", 0
                while not status & 0x01:
                    kind, status, length = struct.unpack(">BBH", self.read(4))
                    self.read(4)
                    payload += self.read(length - 8)
                if kind == 0x12:
                    self.send(prelogin_reply())
                elif kind == 0x10:
                    self.send(login_reply())
                elif kind == 0x01:
                    self.send(run_batch(payload))
                elif kind == 0x06:
                    self.send(done(status=0x0020))
                else:
                    self.send(error(50001, "unsupported request type %d" % kind))
        except (EOFError, ConnectionError):
            pass


def main(port, schema, *seeds):
    with open(schema) as f:
        db.executescript(f.read())
    for seed in seeds:
        table = os.path.splitext(os.path.basename(seed))[0]
        with open(seed, newline="") as f:
            rows = list(csv.reader(f))
        marks = ",".join("?" * len(rows[0]))
        db.executemany('INSERT INTO "%s" (%s) VALUES (%s)' % (table, ",".join(rows[0]), marks), rows[1:])
    db.commit()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", int(port)), Session)
    server.daemon_threads = True
    server.serve_forever()


if __name__ == "__main__":
    main(*sys.argv[1:])
