r"""Stand-in for the cloud drive service that LocalDrive's drive jobs call, which cannot be had here:
the info relay (/folder/browse|create|remove|rename|move/, /file/remove|rename|move/,
/find/propfind/, /groupawareentry/listacls/), the web relay (/webrelay/directupload/,
init|resume|finishbinaryupload/, directdownload/) and the gateway's /member/getinfo/.
Loaded by cloud.py (register(routes, state)); Python 3 standard library only.

State: state.drive[userid] is made on an account's first call: folders and files by id (name,
parent, times, content), under a root "-5" that holds MySyncFolder and the account's
Family Folder (the team folder listacls names). A token is good when state.tokens (filled by the
portal module) maps it to a user; any other token answers status 2. Names travel base64 (UTF-8).
Status: 0 ok, 2 unknown token, 214 name taken / stale file id, 218 not found, 219 refused.

Server mode: an upload that arrives on port 50443 (and any later upload of that file) keeps the
bytes on local disk and writes (FileId, Location1, FileSize) into UserFileTable of the OmniStore
database that the TDS stand-in serves. Location1 is \\127.0.0.1\D$\OmniStore\<user>\<fileid>,
which LocalDrive opens as LocationPathPrefix + "D:\OmniStore\<user>\<fileid>"; the bytes are kept
at OMNISTORE_ROOT + "D:/OmniStore/<user>/<fileid>", so LocationPathPrefix must equal OMNISTORE_ROOT.
Settings (environment): OMNISTORE_DB (sqlite file, default <repo>/out/omnistore.sqlite),
OMNISTORE_ROOT (default "<repo>/out/omnistore/"), DRIVE_CAPACITY_MB (package size, default 5120).
"""
import base64, hashlib, itertools, math, os, re, sqlite3, time, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

REPO = os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
DB = os.environ.get('OMNISTORE_DB', os.path.join(REPO, 'out', 'omnistore.sqlite'))
ROOT = os.environ.get('OMNISTORE_ROOT', os.path.join(REPO, 'out', 'omnistore') + '/')
CAPACITY_MB = int(os.environ.get('DRIVE_CAPACITY_MB', '5120'))
SERVER_PORT = 50443
OK, BAD_TOKEN, EXISTS, NOT_FOUND, REFUSED = 0, 2, 214, 218, 219
OCTETS = 'application/octet-stream'


def b64(s): return base64.b64encode(s.encode('utf-8')).decode()
def unb64(s): return base64.b64decode(s or '').decode('utf-8', 'replace')
def el(tag, value): return '<%s>%s</%s>' % (tag, escape(str(value)), tag)


def answer(root, status, *parts):
    return 200, '<?xml version="1.0" encoding="utf-8"?><%s><status>%d</status>%s</%s>' % (root, status, ''.join(parts), root)


def times(attribute):
    """(creation, access, write) seconds from an <attribute> element or fragment; now where missing."""
    if isinstance(attribute, str):
        try:
            attribute = ET.fromstring('<a>%s</a>' % attribute)
        except ET.ParseError:
            attribute = None
    now, out = int(time.time()), []
    for tag in ('creationtime', 'lastaccesstime', 'lastwritetime'):
        text = attribute.findtext(tag) if attribute is not None else None
        out.append(int(text) if text and text.isdigit() else now)
    return tuple(out)


def multipart(req):
    """Fields of a multipart/form-data body as {name: bytes}."""
    m = re.search(r'boundary=([^;]+)', req.headers.get('Content-Type') or '')
    form = {}
    for part in req.body.split(b'--' + m.group(1).strip('"').encode()) if m else []:
        head, sep, value = part.partition(b'\r\n\r\n')
        name = re.search(rb'; name="([^"]*)"', head)
        if sep and name:
            form[name.group(1).decode()] = value[:-2] if value.endswith(b'\r\n') else value
    return form


def db(sql, args):
    os.makedirs(os.path.dirname(DB), exist_ok=True)
    con = sqlite3.connect(DB, timeout=10)
    with con:
        con.execute('CREATE TABLE IF NOT EXISTS UserFileTable(FileId TEXT PRIMARY KEY, Location1 TEXT, FileSize INTEGER)')
        con.execute(sql, args)
    con.close()


def register(routes, state):
    state.drive, state.drive_tx, ids = {}, {}, itertools.count(1001)

    def add(d, kind, name, parent, node_id=None, t=None):
        n = dict(id=node_id or str(next(ids)), kind=kind, name=name, parent=parent, times=t or times(None), data=b'', local=None)
        d['items'][n['id']] = n
        return n

    def store(user):
        if user not in state.drive:
            d = state.drive[user] = dict(user=user, seq=1, items={})
            add(d, 'folder', '', None, '-5')
            add(d, 'folder', 'MySyncFolder', '-5')
            d['team'] = add(d, 'folder', 'Family Folder', '-5')['id']
        return state.drive[user]

    def children(d, folder_id):
        kids = [n for n in d['items'].values() if n['parent'] == folder_id]
        return sorted(kids, key=lambda n: (n['kind'] != 'folder', n['name'].lower()))

    def find(d, folder_id, name, kind=None):
        return next((n for n in children(d, folder_id) if n['name'].lower() == name.lower() and kind in (None, n['kind'])), None)

    def item(d, node_id, kind):
        n = d['items'].get(node_id)
        return n if n and n['kind'] == kind else None

    def content(n):
        if n['local'] and os.path.exists(n['local']):
            with open(n['local'], 'rb') as fh:
                return fh.read()
        return n['data']

    def put(d, req, parent, name, file_id, data, t=None):
        """Stores an upload: into file file_id, else the same-named file in parent, else a new one."""
        n = item(d, file_id, 'file') or find(d, parent['id'], name, 'file') or add(d, 'file', name, parent['id'])
        n['data'], n['times'] = bytes(data), t or (n['times'][0],) + times(None)[1:]
        if req.port == SERVER_PORT or n['local']:
            location = '\\\\127.0.0.1\\D$\\OmniStore\\%s\\%s' % (d['user'], n['id'])
            n['local'] = ROOT + location.replace('\\\\127.0.0.1\\', '').replace('$\\', ':\\').replace('\\', '/')
            os.makedirs(os.path.dirname(n['local']), exist_ok=True)
            with open(n['local'], 'wb') as fh:
                fh.write(n['data'])
            n['data'] = b''
            db('INSERT OR REPLACE INTO UserFileTable (FileId, Location1, FileSize) VALUES (?, ?, ?)', (n['id'], location, len(data)))
        d['seq'] += 1
        return n

    def drop(d, n):
        for child in children(d, n['id']):
            drop(d, child)
        del d['items'][n['id']]
        if n['local']:
            if os.path.exists(n['local']):
                os.remove(n['local'])
            db('DELETE FROM UserFileTable WHERE FileId = ?', (n['id'],))

    def entry(n):
        attr = '<attribute>%s</attribute>' % ''.join(el(t, v) for t, v in zip(('creationtime', 'lastaccesstime', 'lastwritetime'), n['times']))
        head = el('id', n['id']) + el('display', b64(n['name'])) + attr + '<isencrypted>0</isencrypted>'
        if n['kind'] == 'file':
            return '<file>%s%s</file>' % (head, el('size', len(content(n))))
        return '<folder>%s<issharing>0</issharing></folder>' % head

    # ---- info relay and gateway: XML body with <token> ----
    def browse(d, x, req):
        f = item(d, x.findtext('folderid'), 'folder')
        if not f:
            return NOT_FOUND, []
        kids = children(d, f['id'])
        page = '<page><pageno>1</pageno><pagesize>%d</pagesize><totalcount>%d</totalcount><hasnextpage>0</hasnextpage></page>' % (len(kids), len(kids))
        return OK, ['<parentfolder>%s%s</parentfolder>' % (el('name', b64(f['name'])), el('id', f['id']))] + [entry(n) for n in kids] + [page]

    def propfind(d, x, req):
        kind = 'file' if x.findtext('type') == 'system.file' else 'folder'
        n = find(d, x.findtext('parent'), unb64(x.findtext('find')), kind)
        return OK, [el('type', 'system.' + kind if n else 'system.notfound'), el('id', n['id'] if n else '')]

    def listacls(d, x, req):
        team = d['items'][d['team']]
        return OK, ['<entry>%s%s</entry>' % (el('entryid', team['id']), el('display', b64(team['name'])))]

    def create(d, x, req):
        parent, name = item(d, x.findtext('parent'), 'folder'), unb64(x.findtext('display'))
        if not parent or not name:
            return (NOT_FOUND if not parent else REFUSED), []
        same = find(d, parent['id'], name)
        if same:  # an existing folder of that name is answered with its id
            return EXISTS, [el('id', same['id'])] if same['kind'] == 'folder' else []
        d['seq'] += 1
        return OK, [el('id', add(d, 'folder', name, parent['id'], t=times(x.find('attribute')))['id'])]

    def remove(kind):
        def handle(d, x, req):
            n = item(d, x.findtext('id'), kind)
            if not n or not n['parent']:
                return NOT_FOUND, []
            drop(d, n)
            d['seq'] += 1
            return OK, []
        return handle

    def rename(kind):
        def handle(d, x, req):
            n, name = item(d, x.findtext('id'), kind), unb64(x.findtext('display'))
            if not n or not n['parent']:
                return NOT_FOUND, []
            if not name or find(d, n['parent'], name) not in (None, n):
                return EXISTS, []
            n['name'] = name
            d['seq'] += 1
            return OK, []
        return handle

    def move(kind):
        def handle(d, x, req):
            n, parent = item(d, x.findtext('id'), kind), item(d, x.findtext('parent'), 'folder')
            if not n or not n['parent'] or not parent:
                return NOT_FOUND, []
            up = parent
            while up:  # a folder cannot go into itself or below itself
                if up is n:
                    return REFUSED, []
                up = d['items'].get(up['parent'])
            if find(d, parent['id'], n['name']) not in (None, n):
                return EXISTS, []
            n['parent'] = parent['id']
            d['seq'] += 1
            return OK, []
        return handle

    def getinfo(d, x, req):
        used = math.ceil(sum(len(content(n)) for n in d['items'].values() if n['kind'] == 'file') / 1048576)
        return OK, ['<package>%s</package>' % el('capacity', CAPACITY_MB), el('usedcapacity', used), el('diskfreespace', max(CAPACITY_MB - used, 0))]

    # ---- web relay binary upload: query with tk ----
    def initupload(d, q, req):
        parent, name, file_id = item(d, q.get('pa'), 'folder'), unb64(q.get('na')), q.get('fi')
        if not parent or not name:
            return (NOT_FOUND if not parent else REFUSED), []
        current = item(d, file_id, 'file')
        if (file_id and not current) or (not file_id and find(d, parent['id'], name, 'file')):
            return EXISTS, []
        tx = state.drive_tx.get(q.get('tx'))
        if not (tx and tx['user'] == d['user'] and tx['sg'] == q.get('sg', '') and tx['fi'] == file_id):
            tx = dict(id=uuid.uuid4().hex, user=d['user'], parent=parent['id'], name=name, fi=file_id,
                      fs=int(q.get('fs') or 0), sg=q.get('sg', ''), at=q.get('at', ''), data=bytearray())
            state.drive_tx[tx['id']] = tx
        parts = [el('transid', tx['id']), el('offset', len(tx['data']))]
        if current:
            parts.append(el('latestchecksum', hashlib.sha512(content(current)).hexdigest()))
        return OK, parts

    def transaction(d, q):
        tx = state.drive_tx.get(q.get('tx'))
        return tx if tx and tx['user'] == d['user'] else None

    def resumeupload(d, q, req):
        tx = transaction(d, q)
        if not tx:
            return NOT_FOUND, []
        tx['data'] += req.body
        return OK, [el('offset', len(tx['data']))]

    def finishupload(d, q, req):
        tx, parent = transaction(d, q), None
        if tx:
            del state.drive_tx[tx['id']]
            parent = item(d, tx['parent'], 'folder')
        if not parent:
            return NOT_FOUND, []
        data = bytes(tx['data'])
        if len(data) != tx['fs'] or (tx['sg'] and hashlib.sha512(data).hexdigest() != tx['sg']):
            return REFUSED, []
        return OK, [el('fileid', put(d, req, parent, tx['name'], tx['fi'], data, times(tx['at']))['id'])]

    def user_of(token):
        return getattr(state, 'tokens', {}).get(token or '')

    def route(root, handler, from_query=False):
        def handle(req):
            if from_query:
                args, token = req.query, req.query.get('tk')
            else:
                try:
                    args = ET.fromstring(req.body)
                except ET.ParseError:
                    return answer(root, REFUSED)
                token = args.findtext('token')
            with state.lock:
                user = user_of(token)
                if user is None:
                    return answer(root, BAD_TOKEN)
                d = store(user)
                status, parts = handler(d, args, req)
                return answer(root, status, el('scrip', d['seq']), *parts)
        return handle

    # ---- web relay direct transfer: token in the path /webrelay/<call>/<token>/ ----
    def path_token(req):
        return (req.path.split('/') + ['', ''])[3]

    def directupload(req):
        with state.lock:
            user = user_of(path_token(req))
            if user is None:
                return answer('directupload', BAD_TOKEN)
            d, form = store(user), multipart(req)
            parent, name = item(d, form.get('pa', b'').decode(), 'folder'), form.get('d', b'').decode('utf-8')
            if not parent or not name:
                return answer('directupload', NOT_FOUND if not parent else REFUSED)
            n = put(d, req, parent, name, form.get('fi', b'').decode(), form.get('file', b''))
            return answer('directupload', OK, el('fileid', n['id']))

    def directdownload(req):
        with state.lock:
            user = user_of(path_token(req))
            if user is None:
                return 403, b'', OCTETS
            n = item(store(user), req.query.get('fi'), 'file')
            if not n:
                return 404, b'', OCTETS
            data = content(n)
        m = re.match(r'bytes=(\d+)-(\d*)', req.headers.get('Range') or '')
        if not m:
            return 200, data, OCTETS
        first = int(m.group(1))
        last = min(int(m.group(2) or len(data) - 1), len(data) - 1)
        if first > last:
            return 416, b'', OCTETS, {'Content-Range': 'bytes */%d' % len(data)}
        return 206, data[first:last + 1], OCTETS, {'Content-Range': 'bytes %d-%d/%d' % (first, last, len(data))}

    routes.update({
        '/folder/browse/': route('browse', browse),
        '/find/propfind/': route('propfind', propfind),
        '/groupawareentry/listacls/': route('listacls', listacls),
        '/folder/create/': route('create', create),
        '/folder/remove/': route('remove', remove('folder')),
        '/file/remove/': route('remove', remove('file')),
        '/folder/rename/': route('rename', rename('folder')),
        '/file/rename/': route('rename', rename('file')),
        '/folder/move/': route('move', move('folder')),
        '/file/move/': route('move', move('file')),
        '/member/getinfo/': route('getinfo', getinfo),
        '/webrelay/initbinaryupload/': route('initbinaryupload', initupload, True),
        '/webrelay/resumebinaryupload/': route('resumebinaryupload', resumeupload, True),
        '/webrelay/finishbinaryupload/': route('finishbinaryupload', finishupload, True),
        '/webrelay/directupload/': directupload,
        '/webrelay/directdownload/': directdownload,
    })
