#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which cannot be had here.

Usage: sql_server.py USERS_FILE PORT [PORT ...]

Speaks just enough TDS 7.4 (Microsoft's MS-TDS) for SqlClient, on 127.0.0.1 at each PORT:
PRELOGIN (encryption not supported, so nothing is encrypted), LOGIN7 checked against
USERS_FILE (one login a line: user password database), SQL batches and RPC calls run on one
in-memory SQLite database per database name. Results come back as integer, float or text
columns, or as row counts; a SQLite error comes back as an error token. "CREATE PROCEDURE name
... AS statement" is kept, and an RPC call of that name runs the statement with its input
parameters bound by name. sp_executesql, sp_prepexec, sp_execute and sp_unprepare are served.
"""
import datetime
import re
import socketserver
import sqlite3
import struct
import sys
import threading

# packet types and tokens (MS-TDS 2.2.3.1.1 and 2.2.7)
SQL_BATCH, RPC, REPLY, ATTENTION, LOGIN7, PRELOGIN = 1, 3, 4, 6, 16, 18
COLMETADATA, ROW, DONE, DONEPROC, DONEINPROC = 0x81, 0xD1, 0xFD, 0xFE, 0xFF
ERROR, LOGINACK, ENVCHANGE, RETURNSTATUS, RETURNVALUE = 0xAA, 0xAD, 0xE3, 0x79, 0xAC
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x1, 0x2, 0x10, 0x20
INTN, FLTN, NVARCHAR = 0x26, 0x6D, 0xE7
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
SELECT_CMD = 0xC1
SP_EXECUTESQL, SP_PREPARE, SP_EXECUTE, SP_PREPEXEC, SP_UNPREPARE = 10, 11, 12, 13, 15

databases = {}
databases_lock = threading.Lock()


class TdsError(Exception):
    def __init__(self, number, message, severity=16):
        super().__init__(message)
        self.number, self.severity = number, severity


def database(name):
    with databases_lock:
        if name not in databases:
            db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
            db.execute("CREATE TABLE __procedures (name TEXT PRIMARY KEY, body TEXT)")
            databases[name] = (db, threading.Lock())
        return databases[name]


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(token, status, count=0, cmd=0):
    return struct.pack("<BHHQ", token, status, cmd, count)


def error(number, message, severity=16, state=1):
    body = struct.pack("<iBB", number, state, severity) + us_varchar(message) + b_varchar("SQLSTANDIN") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", ERROR, len(body)) + body


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", ENVCHANGE, len(body)) + body


# ---- values going out --------------------------------------------------------------------
def column_type(values):
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        return INTN
    if present and all(isinstance(v, (int, float)) for v in present):
        return FLTN
    return NVARCHAR


def type_info(kind):
    if kind == NVARCHAR:
        return struct.pack("<BH", NVARCHAR, 8000) + COLLATION
    return bytes([kind, 8])


def value_out(kind, value):
    if value is None:
        return b"\xff\xff" if kind == NVARCHAR else b"\x00"
    if kind == INTN:
        return b"\x08" + struct.pack("<q", value)
    if kind == FLTN:
        return b"\x08" + struct.pack("<d", float(value))
    text = (value.hex() if isinstance(value, bytes) else str(value)).encode("utf-16-le")[:8000]
    return struct.pack("<H", len(text)) + text


def result_set(description, rows):
    kinds = [column_type([row[i] for row in rows]) for i in range(len(description))]
    out = bytearray(struct.pack("<BH", COLMETADATA, len(description)))
    for column, kind in zip(description, kinds):
        out += struct.pack("<IH", 0, 0x0001) + type_info(kind) + b_varchar(column[0])
    for row in rows:
        out.append(ROW)
        for kind, value in zip(kinds, row):
            out += value_out(kind, value)
    return bytes(out)


# ---- values coming in --------------------------------------------------------------------
class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        total = self.unpack("<Q")
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        out = bytearray()
        while True:
            size = self.unpack("<I")
            if size == 0:
                return bytes(out)
            out += self.take(size)


def read_value(r):
    """One TYPE_INFO and its value (MS-TDS 2.2.5.4 to 2.2.5.6), as a Python value."""
    kind = r.unpack("B")
    fixed = {0x30: "<B", 0x32: "<B", 0x34: "<h", 0x38: "<i", 0x7F: "<q", 0x3B: "<f", 0x3E: "<d"}
    if kind in fixed:
        return r.unpack(fixed[kind])
    if kind in (0x26, 0x68, 0x6D, 0x6F, 0x24):  # INTN, BITN, FLTN, DATETIMN, GUID
        r.take(1)
        size = r.unpack("B")
        raw = r.take(size)
        if size == 0:
            return None
        if kind == 0x26:
            return int.from_bytes(raw, "little", signed=True)
        if kind == 0x68:
            return raw[0]
        if kind == 0x6D:
            return struct.unpack("<d" if size == 8 else "<f", raw)[0]
        if kind == 0x6F:
            days, ticks = struct.unpack("<iI", raw) if size == 8 else struct.unpack("<HH", raw)
            scale = 300 if size == 8 else 1 / 60
            return str(datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, seconds=ticks / scale))
        return raw.hex()
    if kind in (0x6A, 0x6C):  # DECIMALN, NUMERICN
        r.take(2)
        scale = r.unpack("B")
        size = r.unpack("B")
        if size == 0:
            return None
        raw = r.take(size)
        number = int.from_bytes(raw[1:], "little") / (10 ** scale)
        return number if raw[0] == 1 else -number
    if kind in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):  # N/VAR/CHAR and VAR/BINARY
        maxlen = r.unpack("<H")
        if kind in (0xE7, 0xEF, 0xA7, 0xAF):
            r.take(5)
        if maxlen == 0xFFFF:
            raw = r.plp()
        else:
            size = r.unpack("<H")
            raw = None if size == 0xFFFF else r.take(size)
        if raw is None or kind in (0xA5, 0xAD):
            return raw
        return raw.decode("utf-16-le" if kind in (0xE7, 0xEF) else "latin-1")
    raise TdsError(8009, "The stand-in does not take parameters of TDS type 0x%02X." % kind)


def skip_all_headers(data):
    return struct.unpack("<I", data[:4])[0] if len(data) >= 4 else 0


def read_rpc(data):
    r = Reader(data, skip_all_headers(data))
    length = r.unpack("<H")
    if length == 0xFFFF:
        proc = r.unpack("<H")
    else:
        proc = r.take(length * 2).decode("utf-16-le")
    r.take(2)
    params = []
    while r.pos < len(data) and data[r.pos] not in (0x80, 0xFF):
        name = r.take(r.unpack("B") * 2).decode("utf-16-le")
        status = r.unpack("B")
        params.append((name, status, read_value(r)))
    return proc, params


# ---- running statements ------------------------------------------------------------------
def statements(sql):
    """Splits a batch into whole SQLite statements."""
    out, start = [], 0
    for i, ch in enumerate(sql):
        if ch == ";" and sqlite3.complete_statement(sql[start:i + 1]):
            out.append(sql[start:i + 1])
            start = i + 1
    if sql[start:].strip():
        out.append(sql[start:])
    return [s for s in out if s.strip().strip(";").strip()]


CREATE_PROC = re.compile(r"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?([\w.]+)\]?(.*?)\bAS\b(.*)$", re.I | re.S)


def run(db, sql, params, in_proc):
    """Runs a batch; returns its tokens, ending in DONE tokens, and whether it failed."""
    token = DONEINPROC if in_proc else DONE
    out = bytearray()
    parts = statements(sql)
    for i, statement in enumerate(parts):
        more = DONE_MORE if in_proc or i < len(parts) - 1 else 0
        try:
            proc = CREATE_PROC.match(statement)
            if proc:
                db.execute("INSERT OR REPLACE INTO __procedures VALUES (?, ?)", (proc.group(1).lower(), proc.group(3).strip()))
                out += done(token, more)
                continue
            names = set(re.findall(r"[@:$](\w+)", statement))
            cursor = db.execute(statement, {k: v for k, v in params.items() if k in names})
            if cursor.description:
                rows = cursor.fetchall()
                out += result_set(cursor.description, rows) + done(token, more | DONE_COUNT, len(rows), SELECT_CMD)
            elif cursor.rowcount >= 0:
                out += done(token, more | DONE_COUNT, cursor.rowcount)
            else:
                out += done(token, more)
        except sqlite3.Error as e:
            out += error(50000, str(e)) + done(token, DONE_ERROR | (DONE_MORE if in_proc else 0))
            return bytes(out), True
    if not parts:
        out += done(token, DONE_MORE if in_proc else 0)
    return bytes(out), False


class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.packet_size = 4096
        self.db = None
        self.prepared = {}
        self.last_handle = 0

    def read_message(self):
        data, kind = bytearray(), None
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.recv_exact(length - 8) or b""
            if status & 0x01:
                return kind, bytes(data)

    def recv_exact(self, n):
        buf = bytearray()
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return bytes(buf)

    def send_message(self, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", REPLY, 1 if last else 0, len(chunk) + 8, 52, (n + 1) % 256, 0) + chunk)

    def handle(self):
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            try:
                if kind == PRELOGIN:
                    self.send_message(self.prelogin())
                elif kind == LOGIN7:
                    reply, ok = self.login(data)
                    self.send_message(reply)
                    if not ok:
                        return
                elif self.db is None:
                    return
                elif kind == SQL_BATCH:
                    text = data[skip_all_headers(data):].decode("utf-16-le")
                    with self.db[1]:
                        self.send_message(run(self.db[0], text, {}, False)[0])
                elif kind == RPC:
                    self.send_message(self.rpc(data))
                elif kind == ATTENTION:
                    self.send_message(done(DONE, DONE_ATTN))
                else:
                    self.send_message(error(8009, "The stand-in does not serve TDS packets of type %d." % kind) + done(DONE, DONE_ERROR))
            except TdsError as e:
                self.send_message(error(e.number, str(e), e.severity) + done(DONE, DONE_ERROR))

    def prelogin(self):
        # VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS
        options = [(0, bytes([11, 0, 0x0B, 0xB8, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = bytearray(), bytearray()
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        return bytes(head) + b"\xff" + bytes(body)

    def login(self, data):
        self.packet_size = min(max(struct.unpack("<I", data[8:12])[0], 512), 32767)

        def field(offset, password=False):
            start, count = struct.unpack("<HH", data[offset:offset + 4])
            raw = data[start:start + count * 2]
            if password:
                raw = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in raw)
            return raw.decode("utf-16-le")

        user, password, dbname = field(40), field(44, True), field(68)
        account = users.get(user.lower())
        if dbname == "" and account:
            dbname = account[1]
        if account is None or account[0] != password or account[1].lower() != dbname.lower():
            return error(18456, "Login failed for user '%s'." % user, 14) + done(DONE, DONE_ERROR), False
        self.db = database(dbname.lower())
        ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("SQL Stand-in") + bytes([11, 0, 0x0B, 0xB8])
        reply = (envchange(1, b_varchar(dbname), b_varchar("master"))
                 + envchange(7, bytes([5]) + COLLATION, b"\x00")
                 + envchange(4, b_varchar(str(self.packet_size)), b_varchar("4096"))
                 + struct.pack("<BH", LOGINACK, len(ack)) + ack
                 + done(DONE, 0))
        return reply, True

    def rpc(self, data):
        proc, params = read_rpc(data)
        values = [p[2] for p in params]

        def by_name(first):
            return {p[0].lstrip("@"): p[2] for p in params[first:]}

        named = by_name(0)
        outputs = b""
        db, lock = self.db
        if proc == SP_EXECUTESQL:
            sql, named = values[0], by_name(2)
        elif proc in (SP_PREPEXEC, SP_PREPARE):
            self.last_handle += 1
            self.prepared[self.last_handle] = values[2]
            outputs = self.return_value(params[0][0], self.last_handle)
            sql, named = (values[2] if proc == SP_PREPEXEC else ""), by_name(3)
        elif proc == SP_EXECUTE:
            sql, named = self.prepared.get(values[0], ""), by_name(1)
        elif proc == SP_UNPREPARE:
            self.prepared.pop(values[0], None)
            sql = ""
        else:
            name = str(proc).strip("[]").split(".")[-1].lower()
            with lock:
                found = db.execute("SELECT body FROM __procedures WHERE name = ?", (name,)).fetchone()
            if found is None:
                return error(2812, "Could not find stored procedure '%s'." % proc) + done(DONEPROC, DONE_ERROR)
            sql = found[0]
        with lock:
            tokens, failed = run(db, sql, named, True)
        return tokens + struct.pack("<Bi", RETURNSTATUS, 0) + outputs + done(DONEPROC, DONE_ERROR if failed else 0)

    def return_value(self, name, value):
        return (struct.pack("<BH", RETURNVALUE, 0) + b_varchar(name) + b"\x01" + struct.pack("<IH", 0, 0)
                + bytes([INTN, 4, 4]) + struct.pack("<i", value))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def load_users(path):
    found = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            parts = line.split()
            if len(parts) == 3:
                found[parts[0].lower()] = (parts[1], parts[2])
    return found


if __name__ == "__main__":
    users = load_users(sys.argv[1])
    servers = [Server(("127.0.0.1", int(port)), Handler) for port in sys.argv[2:]]
    for server in servers[1:]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("SQL Server stand-in listening on 127.0.0.1 at " + ", ".join(sys.argv[2:]), flush=True)
    servers[0].serve_forever()
