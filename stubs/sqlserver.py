#!/usr/bin/env python3
"""Stands in for SQL Server, which can't be had here: speaks the part of TDS that Mono's SqlClient uses,
on loopback, and hands each statement to a fresh in-memory SQLite database loaded with the schema.
Usage: sqlserver.py PORT SCHEMA.sql"""
import datetime, re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
db.create_function('getdate', 0, lambda: datetime.datetime.now().isoformat(' ', 'milliseconds'))
lock = threading.Lock()
COLLATION = bytes.fromhex('0904d00034')


def tsql(sql):
    """The T-SQL that the project uses, in SQLite's words."""
    sql = re.sub(r'(?i)\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY', 'INTEGER PRIMARY KEY AUTOINCREMENT', sql)
    sql = re.sub(r"(?<=[\s(,=])N'", "'", sql)
    return re.sub(r'(?is)\boutput\s+inserted\.(\w+)(.*)', r'\2 RETURNING \1', sql)


def statements(text):
    """The statements of a batch, split at the semicolons that end one: SQLite takes one at a time."""
    parts, part = [], ''
    for piece in text.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            parts.append(part)
            part = ''
    return [s.rstrip(' \t\r\n;') for s in parts + [part] if s.strip(' \t\r\n;')]


def b_varchar(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def nvarchar(value):
    data = str(value).encode('utf-16le')
    return struct.pack('<H', len(data)) + data


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status, command, count):
    return b'\xfd' + struct.pack('<HHq', status, command, count)


def column(name, values):
    """COLMETADATA of one column and the encoder of its values, by the types that SQLite gave."""
    ints = [v for v in values if v is not None]
    if ints and all(type(v) is int for v in ints):
        size = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in ints) else 8
        return (struct.pack('<IHBB', 0, 1, 0x26, size) + b_varchar(name),
                lambda v: b'\0' if v is None else bytes([size]) + v.to_bytes(size, 'little', signed=True))
    return (struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(name),
            lambda v: b'\xff\xff' if v is None else nvarchar(v))


def execute(text, params):
    out = b''
    parts = statements(text)
    for i, sql in enumerate(parts):
        command = {'insert': 0xC3, 'delete': 0xC4, 'update': 0xC5}.get(sql.split()[0].lower(), 0xC1)
        try:
            cursor = db.execute(tsql(sql), params)
            rows = cursor.fetchall()
        except sqlite3.Error as e:
            message = str(e).encode('utf-16le')
            body = struct.pack('<iBBH', 50000, 1, 16, len(message) // 2) + message + b_varchar('sqlserver') + b'\0' + struct.pack('<i', 1)
            return out + token(0xAA, body) + done(0x02, command, 0)
        if cursor.description:
            columns = [column(d[0], [r[j] for r in rows]) for j, d in enumerate(cursor.description)]
            out += b'\x81' + struct.pack('<H', len(columns)) + b''.join(c[0] for c in columns)
            for r in rows:
                out += b'\xd1' + b''.join(c[1](v) for c, v in zip(columns, r))
        more = 0x01 if i < len(parts) - 1 else 0
        out += done(0x10 | more, command, len(rows) if cursor.description else cursor.rowcount)
    return out or done(0, 0xC1, 0)


def rpc(data):
    """sp_executesql: the statement, its declarations, then the named values."""
    p = int.from_bytes(data[:4], 'little') + 6
    values = []
    while p < len(data):
        n = data[p]
        name = data[p + 1:p + 1 + 2 * n].decode('utf-16le')
        kind = data[p + 2 + 2 * n]
        p += 3 + 2 * n
        if kind == 0x26:
            size = data[p + 1]
            value = int.from_bytes(data[p + 2:p + 2 + size], 'little', signed=True) if size else None
            p += 2 + size
        else:
            maxlen = struct.unpack_from('<H', data, p)[0]
            p += 7
            if maxlen == 0xFFFF:
                null = data[p:p + 8] == b'\xff' * 8
                p += 8
                raw, chunk = b'', 0 if null else 1
                while chunk:
                    chunk = struct.unpack_from('<I', data, p)[0]
                    raw += data[p + 4:p + 4 + chunk]
                    p += 4 + chunk
                value = None if null else raw.decode('utf-16le')
            else:
                length = struct.unpack_from('<H', data, p)[0]
                value = None if length == 0xFFFF else data[p + 2:p + 2 + length].decode('utf-16le')
                p += 2 + (0 if length == 0xFFFF else length)
        values.append((name[1:], value))
    return values[0][1], dict(values[2:])


def prelogin():
    options = [(0, bytes([15, 0, 7, 208, 0, 0])), (1, b'\x02'), (2, b'\0'), (3, b'\0' * 4), (4, b'\0')]
    head, body = b'', b''
    for kind, value in options:
        head += struct.pack('>BHH', kind, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b'\xff' + body


def login():
    ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('sqlserver') + bytes([15, 0, 7, 208])
    return (token(0xE3, b'\x01' + b_varchar('QuasaLia') + b_varchar('master')) +
            token(0xE3, b'\x07\x05' + COLLATION + b'\0') + token(0xAD, ack) + done(0, 0, 0))


class Tds(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            data = b''
            while True:
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind, status, length = struct.unpack('>BBH', head[:4])
                data += self.rfile.read(length - 8)
                if status & 1:
                    break
            with lock:
                if kind == 0x12:
                    answer = prelogin()
                elif kind == 0x10:
                    answer = login()
                elif kind == 0x01:
                    answer = execute(data[int.from_bytes(data[:4], 'little'):].decode('utf-16le'), {})
                elif kind == 0x03:
                    answer = execute(*rpc(data))
                else:
                    answer = done(0x20, 0, 0)
            for i in range(0, len(answer), 4088):
                chunk = answer[i:i + 4088]
                self.wfile.write(struct.pack('>BBHHBB', 4, i + 4088 >= len(answer), len(chunk) + 8, 0, 1, 0) + chunk)


if __name__ == '__main__':
    db.executescript(tsql(open(sys.argv[2], encoding='utf-8').read()))
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Tds).serve_forever()
