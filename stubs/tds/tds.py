#!/usr/bin/env python3
"""Stand-in for the SQL Server that holds the OmniStore database (LocalDrive's server mode), which
cannot be had here. Python 3 standard library only.

Speaks TDS 7.x on 127.0.0.1 ports 51433 and 1433 without TLS (the pre-login answers "encryption not
supported"), accepts any SQL login to the database OmniStore, and runs the two statements LocalDrive
sends (as sp_executesql RPC calls with parameters, or as plain batches) against a real
UserFileTable kept in sqlite3:
    select Location1 from UserFileTable WHERE FileId = @FileId
    UPDATE UserFileTable Set FileSize = @FileSize WHERE FileId = @FileId
SET statements answer done, USE answers the database change; any other statement answers an error.
Settings (environment): OMNISTORE_DB, the sqlite3 file (default <repo>/out/omnistore.sqlite),
shared with the cloud stand-in, which writes a row when its server-mode gateway takes an upload.
"""
import os, socketserver, sqlite3, struct, sys, threading

HERE = os.path.dirname(os.path.abspath(__file__))
DB = os.environ.get('OMNISTORE_DB', os.path.join(HERE, '..', '..', 'out', 'omnistore.sqlite'))
PORTS = (51433, 1433)
COLLATION = bytes.fromhex('0904d00034')  # SQL_Latin1_General_CP1_CI_AS
# The statements the client sends (whitespace folded, lower case) -> sqlite3 text, values bound by name.
STATEMENTS = {
    'select location1 from userfiletable where fileid = @fileid':
        'SELECT Location1 FROM UserFileTable WHERE FileId = :FileId',
    'update userfiletable set filesize = @filesize where fileid = @fileid':
        'UPDATE UserFileTable SET FileSize = :FileSize WHERE FileId = :FileId',
}


class SqlError(Exception):
    def __init__(self, number, text):
        Exception.__init__(self, text)
        self.number = number


def bvarchar(s):
    return bytes([len(s)]) + s.encode('utf-16-le')


def usvarchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


def envchange(kind, new, old=''):
    body = bytes([kind]) + (new if isinstance(new, bytes) else bvarchar(new)) + bvarchar(old)
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(token=0xfd, status=0, curcmd=0, count=0):
    return struct.pack('<BHHQ', token, status, curcmd, count)


def error(number, text, token=0xfd):
    body = struct.pack('<iBB', number, 1, 16) + usvarchar(text) + bvarchar('OMNISTORE') + bvarchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body + done(token, 0x02)


def read_value(data, pos):
    """Reads one TYPE_INFO and its value; returns (value, new position)."""
    kind = data[pos]
    if kind == 0x26:  # INTN
        size = data[pos + 2]
        return (int.from_bytes(data[pos + 3:pos + 3 + size], 'little', signed=True) if size else None), pos + 3 + size
    if kind in (0xe7, 0xef, 0xa7, 0xaf):  # NVARCHAR, NCHAR, VARCHAR, CHAR (with collation)
        codec = 'utf-16-le' if kind in (0xe7, 0xef) else 'cp1252'
        maxlen, = struct.unpack_from('<H', data, pos + 1)
        pos += 8
        if maxlen == 0xffff:  # (max): partly length-prefixed chunks
            total, = struct.unpack_from('<Q', data, pos)
            pos += 8
            if total == 0xffffffffffffffff:
                return None, pos
            raw = b''
            while True:
                size, = struct.unpack_from('<I', data, pos)
                raw, pos = raw + data[pos + 4:pos + 4 + size], pos + 4 + size
                if not size:
                    return raw.decode(codec), pos
        size, = struct.unpack_from('<H', data, pos)
        if size == 0xffff:
            return None, pos + 2
        return data[pos + 2:pos + 2 + size].decode(codec), pos + 2 + size
    raise SqlError(8016, 'Parameter type 0x%02x is not supported by this stand-in.' % kind)


class Handler(socketserver.BaseRequestHandler):
    def recv(self, n):
        buf = b''
        while len(buf) < n:
            part = self.request.recv(n - len(buf))
            if not part:
                raise EOFError
            buf += part
        return buf

    def read_message(self):
        payload = b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.recv(8)[:4])
            payload += self.recv(length - 8)
            if status & 0x01:
                return kind, status, payload

    def send(self, payload, kind=0x04):
        chunk = self.size - 8
        parts = [payload[i:i + chunk] for i in range(0, len(payload), chunk)] or [b'']
        for n, part in enumerate(parts):
            last = n == len(parts) - 1
            self.request.sendall(struct.pack('>BBHHBB', kind, 1 if last else 0, len(part) + 8, 0, (n + 1) % 256, 0) + part)

    def handle(self):
        self.size, self.database = 4096, None
        self.db = sqlite3.connect(DB, timeout=10, isolation_level=None)
        try:
            while True:
                kind, status, data = self.read_message()
                reset = envchange(18, b'\x00') if status & 0x08 else b''  # connection reset ack
                if kind == 0x12:  # PRELOGIN
                    opts = [(0, bytes([15, 0, 0x07, 0xd0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
                    head, body, off = b'', b'', 5 * len(opts) + 1
                    for token, value in opts:
                        head += struct.pack('>BHH', token, off + len(body), len(value))
                        body += value
                    self.send(head + b'\xff' + body)
                elif kind == 0x10:  # LOGIN7
                    self.send(self.login(data))
                elif kind == 0x01:  # SQL batch
                    self.send(reset + self.run(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}, 0xfd))
                elif kind == 0x03:  # RPC
                    self.send(reset + self.rpc(data[struct.unpack_from('<I', data)[0]:]))
                elif kind == 0x06:  # attention: nothing is pending, acknowledge
                    self.send(done(status=0x20))
                else:
                    self.send(error(40000, 'Request type 0x%02x is not supported by this stand-in.' % kind))
        except (EOFError, ConnectionError):
            pass
        finally:
            self.db.close()

    def login(self, data):
        version, size = struct.unpack_from('<II', data, 4)
        field = lambda off: data[struct.unpack_from('<H', data, off)[0]:][:2 * struct.unpack_from('<H', data, off + 2)[0]].decode('utf-16-le')
        user, database = field(40), field(68) or 'OmniStore'
        sys.stderr.write('tds %s login %s database %s tds 0x%08x\n' % (self.server.server_address[1], user, database, version))
        if database.lower() != 'omnistore':
            return error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database)
        self.size, self.database = size or 4096, database
        ack = b'\x01' + struct.pack('>I', version) + bvarchar('OmniStore stand-in') + bytes([15, 0, 0x07, 0xd0])
        return (envchange(1, database, 'master') + envchange(7, bytes([5]) + COLLATION)
                + b'\xad' + struct.pack('<H', len(ack)) + ack + envchange(4, str(self.size), '4096') + done())

    def rpc(self, data):
        namelen, = struct.unpack_from('<H', data)
        if namelen == 0xffff:
            proc, pos = struct.unpack_from('<H', data, 2)[0], 6
        else:
            proc, pos = data[2:2 + 2 * namelen].decode('utf-16-le'), 4 + 2 * namelen
        if proc not in (10, 'sp_executesql'):
            return error(2812, "Could not find stored procedure '%s'." % proc, 0xfe)
        values, names = [], []
        try:
            while pos < len(data) and data[pos] not in (0x80, 0xff):
                n = data[pos]
                names.append(data[pos + 1:pos + 1 + 2 * n].decode('utf-16-le'))
                value, pos = read_value(data, pos + 2 + 2 * n)
                values.append(value)
        except SqlError as e:
            return error(e.number, str(e), 0xfe)
        params = {name.lstrip('@'): value for name, value in zip(names[2:], values[2:])}
        return self.run(values[0] or '', params, 0xff) + b'\x79' + struct.pack('<i', 0) + done(0xfe)

    def run(self, sql, params, token):
        sys.stderr.write('tds %s %s %r %r\n' % (self.server.server_address[1], 'rpc' if token == 0xff else 'batch', sql, params))
        key = ' '.join(sql.split()).lower().rstrip(';')
        if key.startswith('set '):
            return done(token)
        if key.startswith('use '):
            new = key[4:].strip('[] ')
            if new != 'omnistore':
                return error(911, 'Database \'%s\' does not exist.' % new, token)
            old, self.database = self.database, 'OmniStore'
            return envchange(1, self.database, old) + done(token)
        if key not in STATEMENTS:
            return error(40000, 'Statement not supported by this stand-in: ' + sql, token)
        try:
            cur = self.db.execute(STATEMENTS[key], params)
        except sqlite3.Error as e:
            return error(137, str(e), token)
        if cur.description is None:
            return done(token, 0x10, 0xc5, cur.rowcount)
        rows = cur.fetchall()
        out = b'\x81' + struct.pack('<H', 1) + struct.pack('<IH', 0, 0x0009) + b'\xe7' + struct.pack('<H', 8000) + COLLATION + bvarchar('Location1')
        for value, in rows:
            text = None if value is None else str(value).encode('utf-16-le')
            out += b'\xd1' + (b'\xff\xff' if text is None else struct.pack('<H', len(text)) + text)
        return out + done(token, 0x10, 0xc1, len(rows))


class Server(socketserver.ThreadingMixIn, socketserver.TCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    os.makedirs(os.path.dirname(os.path.abspath(DB)), exist_ok=True)
    with sqlite3.connect(DB) as db:
        db.execute('CREATE TABLE IF NOT EXISTS UserFileTable(FileId TEXT PRIMARY KEY, Location1 TEXT, FileSize INTEGER)')
    for port in PORTS:
        threading.Thread(target=Server(('127.0.0.1', port), Handler).serve_forever, daemon=True).start()
    print('tds stand-in listening on', PORTS, 'database', os.path.abspath(DB), flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
