# A stand-in for Microsoft SQL Server, for running and testing the service on this machine: it is not SQL Server.
# It speaks as much TDS 7.4 as the service's SqlClient sends (PRELOGIN, LOGIN7, SQL batches) and hands every
# statement on to SQLite (one in-memory database). Usage: python3 stubs/sqlserver.py db/MOMMGR.sql (port 14330, as in DBCON)
import re
import socketserver
import sqlite3
import struct
import sys
import threading

db = sqlite3.connect(':memory:', isolation_level=None, check_same_thread=False)
db.execute('PRAGMA foreign_keys=ON')
lock = threading.Lock()


def ucs2(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    return bytes([len(ucs2(s)) // 2]) + ucs2(s)


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def tsql_to_sqlite(sql):
    sql = re.sub(r'@@identity', 'last_insert_rowid()', sql, flags=re.I)
    return re.sub(r'\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)', 'INTEGER', sql, flags=re.I)


def statements(sql):
    buf = ''
    for part in sql.split(';'):
        buf += part + ';'
        if sqlite3.complete_statement(buf):
            if buf.strip('; \t\r\n'):
                yield buf
            buf = ''
    if buf.strip('; \t\r\n'):
        yield buf


def result_set(cur):
    rows = cur.fetchall()
    ints = [all(r[i] is None or isinstance(r[i], int) for r in rows) and any(isinstance(r[i], int) for r in rows)
            for i in range(len(cur.description))]
    out = struct.pack('<BH', 0x81, len(ints))
    for col, is_int in zip(cur.description, ints):
        out += struct.pack('<IH', 0, 1)  # UserType, Flags: nullable
        out += b'\x26\x04' if is_int else b'\xe7\x40\x1f' + bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
        out += b_varchar(col[0])
    for r in rows:
        out += b'\xd1'
        for v, is_int in zip(r, ints):
            if v is None:
                out += b'\x00' if is_int else b'\xff\xff'
            elif is_int:
                out += struct.pack('<Bi', 4, v)
            else:
                data = ucs2(str(v))
                out += struct.pack('<H', len(data)) + data
    return out, len(rows)


def run_batch(sql):
    out = b''
    with lock:
        stmts = list(statements(tsql_to_sqlite(sql)))
        for i, stmt in enumerate(stmts):
            more = 0x01 if i < len(stmts) - 1 else 0
            try:
                cur = db.execute(stmt)
                if cur.description is not None:
                    tokens, count = result_set(cur)
                    out += tokens
                else:
                    count = cur.rowcount
                out += done(0x10 | more, count)  # DONE_COUNT
            except sqlite3.Error as e:
                text = str(e)
                number = 2627 if 'UNIQUE' in text else 547 if 'FOREIGN KEY' in text else 50000
                body = struct.pack('<iBBH', number, 1, 16, len(ucs2(text)) // 2) + ucs2(text)
                body += b_varchar('stub') + b_varchar('') + struct.pack('<i', 1)
                return out + struct.pack('<BH', 0xAA, len(body)) + body + done(0x02)  # DONE_ERROR ends the batch
    return out or done(0)


PRELOGIN = (b'\x00\x00\x10\x00\x06' b'\x01\x00\x16\x00\x01' b'\x04\x00\x17\x00\x01' b'\xff'
            b'\x0f\x00\x07\xd0\x00\x00' b'\x02' b'\x00')  # VERSION 15.0.2000, ENCRYPTION not supported, no MARS
LOGINACK = b'\x01' + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar('stub') + b'\x0f\x00\x07\xd0'
LOGIN_REPLY = struct.pack('<BH', 0xAD, len(LOGINACK)) + LOGINACK + done(0)


class Handler(socketserver.BaseRequestHandler):
    def recv_exact(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def send(self, payload):
        for i in range(0, max(len(payload), 1), 4088):
            part = payload[i:i + 4088]
            last = i + 4088 >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 1 if last else 0, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        try:
            while True:
                kind, message = None, b''
                while True:
                    ptype, status, length = struct.unpack('>BBH', self.recv_exact(4))
                    message += self.recv_exact(length - 4)[4:]
                    kind = kind or ptype
                    if status & 0x01:
                        break
                if kind == 0x12:
                    self.send(PRELOGIN)
                elif kind == 0x10:
                    self.send(LOGIN_REPLY)
                elif kind == 0x01:
                    headers = struct.unpack('<I', message[:4])[0]
                    self.send(run_batch(message[headers:].decode('utf-16-le')))
        except (EOFError, ConnectionError):
            pass


if __name__ == '__main__':
    with open(sys.argv[1], encoding='utf-8') as f:
        db.executescript(tsql_to_sqlite(f.read()))
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', 14330), Handler)
    server.daemon_threads = True
    server.serve_forever()
