#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server (it can't be had here): a small TDS 7.4 server over SQLite.

    python3 stubs/sqlserver/server.py PORT LOGIN PASSWORD

Listens on 127.0.0.1:PORT and accepts the one LOGIN and PASSWORD given. Each NAME.sql file beside
this script is built at start into an in-memory SQLite database NAME (a first line
"-- schema: FILE" runs FILE first). It answers PRELOGIN (no encryption), LOGIN7, SQL batches and
RPC sp_executesql, running the program's T-SQL after the small rewrites of tsql() below.
"""
import calendar, datetime, os, re, socketserver, sqlite3, struct, sys, threading

HERE = os.path.dirname(os.path.abspath(__file__))
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
PACKET = 4096


def now():
    return datetime.datetime.now().replace(microsecond=0)


def parse_date(value):
    return datetime.datetime.fromisoformat(str(value)[:19])


def datepart(part, value):
    return None if value is None else getattr(parse_date(value), part.lower())


def dateadd(part, number, value):
    if value is None:
        return None
    d, part = parse_date(value), part.lower()
    if part in ("month", "year"):
        months = d.year * 12 + d.month - 1 + number * (12 if part == "year" else 1)
        year, month = divmod(months, 12)
        day = min(d.day, calendar.monthrange(year, month + 1)[1])
        d = d.replace(year=year, month=month + 1, day=day)
    else:
        d += datetime.timedelta(days=number)
    return str(d)


def eomonth(value):
    if value is None:
        return None
    d = parse_date(value)
    return str(d.date().replace(day=calendar.monthrange(d.year, d.month)[1]))


def top_to_limit(sql):
    """SELECT TOP n ... becomes SELECT ... LIMIT n, closed where its parenthesis (or the text) ends."""
    while True:
        m = re.search(r"\bselect\s+top\s+(\d+)\s", sql, re.I)
        if not m:
            return sql
        depth, in_string, end = 0, False, len(sql)
        for i in range(m.end(), len(sql)):
            c = sql[i]
            if c == "'":
                in_string = not in_string
            elif not in_string and c == "(":
                depth += 1
            elif not in_string and c == ")":
                if depth == 0:
                    end = i
                    break
                depth -= 1
        sql = sql[:m.start()] + "select " + sql[m.end():end] + " LIMIT " + m.group(1) + sql[end:]


def tsql(sql):
    """Rewrites the T-SQL that SQLite reads otherwise; the functions SQLite lacks are in open_db."""
    sql = re.sub(r"\[dbo\]\.", "", sql, flags=re.I)
    sql = re.sub(r"\bsys\.", "sys_", sql, flags=re.I)
    sql = re.sub(r"\bISNULL\s*\(", "IFNULL(", sql, flags=re.I)
    sql = re.sub(r"\bCONVERT\s*\(\s*NVARCHAR\s*,\s*([^,()]+?)\s*,\s*23\s*\)", r"date(\1)", sql, flags=re.I)
    sql = re.sub(r"\b(DATEPART|DATEADD)\s*\(\s*(\w+)\s*,", r"\1('\2',", sql, flags=re.I)
    sql = re.sub(r"\bAS\s+datetime\s*\)", "AS TEXT)", sql, flags=re.I)
    sql = re.sub(r"(?<=')\s*\+|\+\s*(?=')", " || ", sql)
    return top_to_limit(sql)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, port, login, password):
        self.login, self.password, self.lock = login, password, threading.Lock()
        self.databases = {}
        for name in sorted(os.listdir(HERE)):
            if name.endswith(".sql") and not name.startswith("_"):
                self.databases[name[:-4].lower()] = self.open_db(name)
        self.names = dict(self.databases["master"].execute("select database_id, name from sys_databases"))
        super().__init__(("127.0.0.1", port), Session)

    def open_db(self, file_name):
        db = sqlite3.connect(":memory:", check_same_thread=False)
        db.create_function("getdate", 0, lambda: str(now()))
        db.create_function("datepart", 2, datepart)
        db.create_function("dateadd", 3, dateadd)
        db.create_function("eomonth", 1, eomonth)
        db.create_function("len", 1, lambda s: None if s is None else len(str(s).rstrip(" ")))
        db.create_function("db_name", 1, lambda i: self.names.get(i))
        db.create_function("has_dbaccess", 1, lambda n: int(n is not None and n.lower() in self.databases))
        with open(os.path.join(HERE, file_name), encoding="utf-8") as f:
            script = f.read()
        first = re.match(r"-- schema: (\S+)", script)
        if first:
            with open(os.path.join(HERE, first.group(1)), encoding="utf-8") as f:
                script = f.read() + script
        db.executescript(script)
        return db


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status=0, command=0xC1, count=0, kind=0xFD):
    return struct.pack("<BHHQ", kind, status, command, count)


def error(number, severity, message):
    body = struct.pack("<IBB", number, 1, severity) + struct.pack("<H", len(message))
    body += message.encode("utf-16-le") + b_varchar("STANDIN") + b_varchar("") + struct.pack("<I", 1)
    return token(0xAA, body) + done(status=0x02)


def result_set(description, rows):
    """COLMETADATA and ROW tokens: whole numbers as bigint, floats as float, all else NVARCHAR."""
    kinds = []
    for i in range(len(description)):
        values = {type(r[i]) for r in rows if r[i] is not None}
        kinds.append("i" if values == {int} else "f" if values and values <= {int, float} else "n")
    meta = {"i": b"\x26\x08", "f": b"\x6d\x08", "n": b"\xe7" + struct.pack("<H", 8000) + COLLATION}
    out = b"\x81" + struct.pack("<H", len(kinds))
    for kind, column in zip(kinds, description):
        out += struct.pack("<IH", 0, 1) + meta[kind] + b_varchar((column[0] or "")[:128])
    for row in rows:
        out += b"\xd1"
        for kind, value in zip(kinds, row):
            if kind == "n":
                data = None if value is None else str(value).encode("utf-16-le")[:8000]
                out += b"\xff\xff" if data is None else struct.pack("<H", len(data)) + data
            elif value is None:
                out += b"\x00"
            else:
                out += b"\x08" + struct.pack("<q" if kind == "i" else "<d", value)
    return out


def read_value(data, pos):
    """One RPC parameter's TYPE_INFO and value: SqlClient sends sp_executesql's text as NVARCHAR."""
    if data[pos] != 0xE7:
        raise ValueError("parameter type 0x%02x" % data[pos])
    length = struct.unpack_from("<H", data, pos + 8)[0]
    if length == 0xFFFF:
        return None, pos + 10
    return data[pos + 10:pos + 10 + length].decode("utf-16-le"), pos + 10 + length


class Session(socketserver.BaseRequestHandler):
    def receive(self):
        kind, payload = None, b""
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.read(length - 8) or b""
            if status & 0x01:
                return kind, payload

    def read(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        size = PACKET - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, part in enumerate(parts, 1):
            status = 1 if number == len(parts) else 0
            self.request.sendall(struct.pack(">BBHHBB", 4, status, len(part) + 8, 0, number % 256, 0) + part)

    def handle(self):
        self.db = None
        while True:
            kind, payload = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                answer = self.login7(payload)
                self.send(answer)
                if self.db is None:
                    return
            elif kind == 0x01:
                skip = struct.unpack_from("<I", payload)[0]
                self.send(self.execute(payload[skip:].decode("utf-16-le"), {}))
            elif kind == 0x03:
                self.send(self.rpc(payload))

    def prelogin(self):
        options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset, head, body = 5 * len(options) + 1, b"", b""
        for number, value in options:
            head += struct.pack(">BHH", number, offset + len(body), len(value))
            body += value
        return head + b"\xff" + body

    def login7(self, data):
        def field(at):
            offset, count = struct.unpack_from("<HH", data, at)
            return data[offset:offset + 2 * count]

        user = field(40).decode("utf-16-le")
        password = bytes(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) & 0x0F) << 4) for b in field(44)).decode("utf-16-le")
        database = field(68).decode("utf-16-le") or "master"
        if user != self.server.login or password != self.server.password:
            return error(18456, 14, "Login failed for user '%s'." % user)
        if database.lower() not in self.server.databases:
            return error(4060, 11, 'Cannot open database "%s" requested by the login. The login failed.' % database)
        self.db = self.server.databases[database.lower()]
        ack = token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("SQL Server stand-in") + bytes([16, 0, 0, 0]))
        return (token(0xE3, b"\x01" + b_varchar(database) + b_varchar("master"))
                + token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
                + token(0xE3, b"\x04" + b_varchar(str(PACKET)) + b_varchar(str(PACKET)))
                + ack + done(command=0))

    def rpc(self, data):
        pos = struct.unpack_from("<I", data)[0]
        name_length = struct.unpack_from("<H", data, pos)[0]
        pos += 2
        if name_length == 0xFFFF:
            name, pos = {10: "sp_executesql"}.get(struct.unpack_from("<H", data, pos)[0]), pos + 2
        else:
            name, pos = data[pos:pos + 2 * name_length].decode("utf-16-le"), pos + 2 * name_length
        pos += 2
        values = []
        while pos < len(data) and data[pos] not in (0x80, 0xFF):
            parameter = data[pos + 1:pos + 1 + 2 * data[pos]].decode("utf-16-le")
            value, pos = read_value(data, pos + 2 + 2 * data[pos])
            values.append((parameter, value))
        if name != "sp_executesql" or not values:
            return error(2812, 16, "Could not find stored procedure '%s'." % name)
        answer = self.execute(values[0][1], {p.lstrip("@"): v for p, v in values[2:]})
        if answer.endswith(done(status=0x02)):
            return answer
        return answer[:-13] + done(0x10, 0xC1, struct.unpack("<Q", answer[-8:])[0], 0xFF) \
            + b"\x79" + struct.pack("<i", 0) + done(0, 0xE0, 0, 0xFE)

    def execute(self, sql, parameters):
        with self.server.lock:
            try:
                cursor = self.db.execute(tsql(sql), parameters)
                rows = cursor.fetchall()
            except sqlite3.Error as e:
                print("stand-in SQL error: %s\n%s" % (e, tsql(sql)), file=sys.stderr, flush=True)
                return error(102, 16, str(e))
        return result_set(cursor.description, rows) + done(0x10, 0xC1, len(rows))


if __name__ == "__main__":
    port, login, password = int(sys.argv[1]), sys.argv[2], sys.argv[3]
    with Server(port, login, password) as server:
        print("SQL Server stand-in on 127.0.0.1:%d" % port, flush=True)
        server.serve_forever()
