"""Stand-in for the cloud service's portal (/member/... registration and home cloud areas), device
manager (/aae/...), service gateway (requestservicegateway, requesttoken, obtaintoken,
listmerchandise) and update feed (/gus/...), which cannot be had here. Answers in the XML that
SelriNex's ApiProxy and LocalDrive's sign-in parse; loaded by cloud.py (register(routes, state)).

State (kept while it runs): state.accounts[userid] = {'password' (plain), 'email', 'sgroup',
'created'}; state.tokens[token] = userid (requesttoken and obtaintoken); state.areas (owner,
members, access code, host device id = areaguid); state.devices (owner, ticket, name, desc, nat,
ice info, last contact); state.usertickets. Accounts come from /member/newregister/ (plain XML,
or base64 AES-128-ECB with the key newregister2 uses) and from CLOUD_ACCOUNTS ("user:pw,...",
default "demo:demo1234").
Rules: a password is accepted plain or as the MD5 (hex, any case) of its lower-case form. A
device is up (status 2) while it has been in contact (login, keepalive, profile or ICE update,
a wake) within CLOUD_DEVICE_TIMEOUT seconds (default 20); after that it is asleep (4) when its
description names a wake-on-LAN adapter (realtek / intel), else offline (1); a wake brings an
asleep device up. Auth failures answer 1 on /aae/ and 2 on /member/. Relay and gateway hosts are
127.0.0.1 for requests on port 50443 (LocalDrive's server mode adds the port), else
sp.portal.example. The update feed offers CLOUD_UPDATE_VERSION (default 1.0.1.0) to older clients;
its download is the installer stand-in out/HomeCloudServerSetup.exe (stubs/update).
"""
import base64, hashlib, json, os, re, secrets, subprocess, time
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

S = None
TIMEOUT = float(os.environ.get('CLOUD_DEVICE_TIMEOUT', '20'))
UPDATE_VERSION = os.environ.get('CLOUD_UPDATE_VERSION', '1.0.1.0')
SETUP = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '..', 'out', 'HomeCloudServerSetup.exe')
# The keys the clients use for these bodies, taken in the form the client code holds them.
AES_KEY, DES3_KEY = b'AES_KEY_16_BYTES', base64.b64decode('OTFEQjdBQzdFRUUzNEQ2MDgyOEE5MjNE')
RELAYS = {'relayinfo': '127.0.0.1:5061', 'stuninfo': '127.0.0.1:3478', 'turninfo': '127.0.0.1:3478'}


def md5(text):
    return hashlib.md5(text.encode('utf-8')).hexdigest()


def crypt(cipher, key, data, decrypt=False):
    args = ['openssl', 'enc', '-' + cipher, '-K', key.hex()] + (['-d'] if decrypt else [])
    return subprocess.run(args, input=data, stdout=subprocess.PIPE, stderr=subprocess.DEVNULL, check=True).stdout


def el(name, value):
    return '<%s>%s</%s>' % (name, escape(str(value if value is not None else '')), name)


def host(req, port=''):
    return ('127.0.0.1' + port) if req.port == 50443 else 'sp.portal.example'


def route(routes, path, root, bad):
    """Registers fn for path: fn(req, fields) -> (status, inner xml); bad XML answers `bad`."""
    def wrap(fn):
        def handler(req):
            text = req.text.strip()
            encrypted = root == 'newregister' and text and not text.startswith('<')
            try:
                if encrypted:
                    text = crypt('aes-128-ecb', AES_KEY, base64.b64decode(text), True).decode('utf-8')
                fields = {c.tag: (c.text or '').strip() for c in ET.fromstring(text)}
            except Exception:
                status, inner = bad, ''
            else:
                with S.lock:
                    status, inner = fn(req, fields)
            out = '<?xml version="1.0" encoding="utf-8"?><%s>%s%s</%s>' % (root, el('status', status), inner, root)
            if encrypted:
                return 200, base64.b64encode(crypt('aes-128-ecb', AES_KEY, out.encode('utf-8'))).decode(), 'text/plain'
            return 200, out
        routes[path] = handler
        return fn
    return wrap


def pw_ok(userid, given):
    a = S.accounts.get(userid)
    return bool(a) and given != '' and (given == a['password'] or given.lower() == md5(a['password'].lower()))


def cusid(userid):
    return 'C' + md5(userid)[:10]


def endtime(userid):
    created = S.accounts[userid].setdefault('created', time.time())
    return time.strftime('%Y-%m-%d %H:%M:%S', time.localtime(created + 365 * 86400))


def new_token(userid):
    token = secrets.token_hex(16)
    S.tokens[token] = userid
    return token


def token_answer(req, userid):
    h = host(req)
    return (el('token', new_token(userid)) + el('inforelay', h) + el('filerelay', h) + el('webrelay', h) +
            el('navigate', h) + '<package>' + el('display', 'HomeCloud') + '</package>')


# ---- devices ----
def status_of(d):
    if time.time() - d['seen'] <= TIMEOUT:
        return '2'
    return '4' if re.search('realtek|intel', d['desc']) else '1'


def find_device(did):
    did = (did or '').lower()
    return next((d for d in S.devices.values() if did in (d['id'].lower(), md5(d['id']))), None)


def device_auth(f):
    """(device, 0) for the device holding the ticket of account cusid, named by deviceid (its id
    or the MD5 of it); else (None, 1) for a bad ticket, (None, 3) for another device id."""
    d = next((d for d in S.devices.values() if d['ticket'] == f.get('deviceticket')), None)
    if not d or cusid(d['userid']) != f.get('cusid'):
        return None, 1
    if 'deviceid' in f and find_device(f['deviceid']) is not d:
        return None, 3
    d['seen'] = time.time()
    return d, 0


def visible_devices(userid):
    """The account's devices and the host devices of the areas it is a member of."""
    hosts = [a['areaguid'] for a in S.areas.values() if userid in a['members']]
    return [d for d in S.devices.values() if d['userid'] == userid or d['id'] in hosts]


# ---- areas ----
def user_area(userid, f):
    """(area, 0) when userid's password is right and attachableareaid names an area; 2 / 260."""
    if not pw_ok(userid, f.get('passwd', '')):
        return None, 2
    area = S.areas.get(f.get('attachableareaid'))
    return (area, 0) if area else (None, 260)


def register(routes, state):
    global S
    S = state
    for name in ('accounts', 'tokens', 'areas', 'devices', 'usertickets'):
        if not hasattr(state, name):
            setattr(state, name, {})
    for pair in os.environ.get('CLOUD_ACCOUNTS', 'demo:demo1234').split(','):
        if ':' in pair:
            uid, pw = pair.split(':', 1)
            state.accounts.setdefault(uid, {'password': pw, 'email': '', 'sgroup': '0', 'created': time.time()})

    # ---- portal: registration ----
    @route(routes, '/member/newregister/', 'newregister', '999')
    def newregister(req, f):
        uid, pw = f.get('userid', ''), f.get('passwd', '')
        if not uid or not pw:
            return '255', ''
        if uid in S.accounts:
            return '250', ''
        S.accounts[uid] = {'password': pw, 'email': f.get('email', ''), 'sgroup': f.get('sgroup', '0'),
                           'devicename': f.get('devicename', '') if f.get('ignorehardwaredata') != '1' else '',
                           'created': time.time()}
        return '0', ''

    @route(routes, '/member/queryexistence/', 'queryexistence', '999')
    def queryexistence(req, f):
        if not f.get('userid'):
            return '255', ''
        known = '1' if f['userid'] in S.accounts else '0'
        return '0', el('existence', known) + el('asusssostate', known)

    # ---- portal and service gateway: gateway and tokens ----
    @route(routes, '/member/requestservicegateway/', 'requestservicegateway', '999')
    def requestservicegateway(req, f):
        if not pw_ok(f.get('userid', ''), f.get('hashpwd', '')):
            return '2', ''
        gw = host(req, ':50443')
        return '0', el('servicegateway', gw) + el('wesservicegateway', gw)

    def gateway_test(req):
        if req.path not in ('/', '/sg'):
            return 404, b'not found'
        return 200, '<?xml version="1.0" encoding="utf-8"?><servicegateway>%s</servicegateway>' % el('status', 0)
    routes['/'] = gateway_test

    @route(routes, '/member/requesttoken/', 'aaa', '999')
    def requesttoken(req, f):
        uid, pw = f.get('userid', ''), f.get('password', '')
        if f.get('symmetrypwd'):
            try:
                pw = crypt('des-ede3', DES3_KEY, base64.b64decode(f['symmetrypwd']), True).decode('utf-8')
            except Exception:
                pw = ''
        if not pw_ok(uid, pw):
            return '2', ''
        return '0', token_answer(req, uid)

    @route(routes, '/member/obtaintoken/', 'obtaintoken', '999')
    def obtaintoken(req, f):
        uid = f.get('userid', '')
        if not any(a['accesscode'] == f.get('accesscode') and uid in a['members'] for a in S.areas.values()):
            return '2', ''
        return '0', token_answer(req, uid)

    @route(routes, '/member/listmerchandise/', 'listmerchandise', '999')
    def listmerchandise(req, f):
        uid = f.get('userid', '')
        if S.tokens.get(f.get('token')) != uid or uid not in S.accounts:
            return '2', ''
        return '0', '<merchandise>' + el('type', 'HomeCloud') + el('endtime', endtime(uid)) + '</merchandise>'

    # ---- device manager ----
    @route(routes, '/aae/getservicearea', 'getservicearea', '7')
    def getservicearea(req, f):
        if not pw_ok(f.get('userid', ''), f.get('passwd', '')):
            return '1', ''
        return '0', el('servicearea', host(req, ':50443'))

    @route(routes, '/aae/login', 'login', '7')
    def login(req, f):
        uid = f.get('userid', '')
        if not pw_ok(uid, f.get('passwd', '')):
            return '1', ''
        did = f.get('deviceid') or secrets.token_hex(16)
        d = S.devices.get(did)
        if d and d['userid'] != uid:
            return '3', ''
        if not d:
            d = S.devices[did] = {'id': did, 'userid': uid, 'desc': '', 'nat': '', 'ice': '', 'nuser': '', 'ip': req.client}
        d.update(name=f.get('devicename', ''), ticket=secrets.token_hex(16), seen=time.time())
        userticket = secrets.token_hex(16)
        S.usertickets[userticket] = uid
        return '0', (el('cusid', cusid(uid)) + el('userticket', userticket) + el('deviceticket', d['ticket']) +
                     el('deviceid', did) + ''.join(el(k, v) for k, v in RELAYS.items()))

    @route(routes, '/aae/keepalive', 'keepalive', '7')
    def keepalive(req, f):
        return device_auth(f)[1], ''

    @route(routes, '/aae/updateprofile', 'updateprofile', '7')
    def updateprofile(req, f):
        d, code = device_auth(f)
        if d:
            d.update(name=f.get('devicename', '') or d['name'], desc=f.get('devicedesc', ''), nat=f.get('devicenat', ''))
            try:
                d['ip'] = json.loads(d['nat']).get('publicip') or d['ip']
            except ValueError:
                pass
        return code, ''

    @route(routes, '/aae/updateiceinfo', 'updateiceinfo', '7')
    def updateiceinfo(req, f):
        d, code = device_auth(f)
        if d:
            d['ice'] = f.get('iceinfo', '')
        return code, ''

    @route(routes, '/aae/userbindtodevice_update', 'userbindtodevice_update', '7')
    def userbindtodevice_update(req, f):
        d, code = device_auth(f)
        if d:
            d['nuser'] = f.get('nuser', '')
        return code, ''

    @route(routes, '/aae/listprofile', 'listprofile', '7')
    def listprofile(req, f):
        uid = S.usertickets.get(f.get('userticket'))
        d, code = device_auth({k: f.get(k) for k in ('cusid', 'deviceticket')})
        if not d or uid != d['userid']:
            return '1', ''
        return '0', ''.join('<profile>%s</profile>' % ''.join((
            el('deviceid', p['id']), el('devicename', p['name']), el('deviceip', p['ip']), el('devicestatus', status_of(p)),
            el('devicenat', p['nat']), el('devicedesc', p['desc']), el('iceinfo', p['ice']))) for p in visible_devices(uid))

    @route(routes, '/aae/wakeupdevice', 'wakeupdevice', '7')
    def wakeupdevice(req, f):
        d, code = device_auth({k: f.get(k) for k in ('cusid', 'deviceid', 'deviceticket')})
        if not d:
            return str(code), el('errordesc', 'authentication failed' if code == 1 else 'no such device')
        target = find_device(f.get('targetdeviceid'))
        if target not in visible_devices(d['userid']):
            return '3', el('errordesc', 'no such device')
        if status_of(target) == '1':
            return '10', el('errordesc', 'device is offline and has no wake-on-LAN adapter')
        target['seen'] = time.time()
        return '0', ''

    # ---- portal: home cloud areas ----
    @route(routes, '/member/initattachablearea/', 'initattachablearea', '999')
    def initattachablearea(req, f):
        uid = f.get('userid', '')
        if not pw_ok(uid, f.get('passwd', '')):
            return '2', ''
        if not f.get('deviceid'):
            return '255', ''
        if any(a['owner'] == uid for a in S.areas.values()):
            return '501', ''
        aid = 'AA' + secrets.token_hex(6)
        S.areas[aid] = {'id': aid, 'owner': uid, 'members': [uid], 'accesscode': secrets.token_hex(8),
                        'areaguid': f['deviceid'], 'name': f.get('attachableareaname', ''),
                        'dmhost': f.get('devicemanagerhost', '')}
        return '0', el('attachableareaid', aid)

    @route(routes, '/member/listattachablearea/', 'listattachablearea', '999')
    def listattachablearea(req, f):
        uid = f.get('userid', '')
        if not pw_ok(uid, f.get('passwd', '')):
            return '2', ''
        return '0', ''.join('<attachablearea>%s</attachablearea>' % (
            el('attachableareaid', a['id']) + el('attachableareaname', a['name']) + el('accesscode', a['accesscode']) +
            el('areaguid', a['areaguid']) + el('devicemanagerhost', a['dmhost']))
            for a in S.areas.values() if uid in a['members'])

    @route(routes, '/member/resetattachablearea/', 'resetattachablearea', '999')
    def resetattachablearea(req, f):
        area, code = user_area(f.get('userid', ''), f)
        if area and area['owner'] != f['userid']:
            return '5', ''
        if area:
            area.update(accesscode=secrets.token_hex(8), members=[area['owner']])
        return code, ''

    @route(routes, '/member/attachableareaheartbeat/', 'attachableareaheartbeat', '999')
    def attachableareaheartbeat(req, f):
        uid = f.get('userid', '')
        if not pw_ok(uid, f.get('passwd', '')):
            return '2', ''
        area = next((a for a in S.areas.values() if a['areaguid'] == f.get('deviceid') and uid in a['members']), None)
        if not area:
            return '260', ''
        d = S.devices.get(area['areaguid'])
        if d and uid == area['owner']:
            d['seen'] = time.time()
        return '0', el('attachableareastate', status_of(d) if d else '1')

    @route(routes, '/member/listattachablemember/', 'listattachablemember', '999')
    def listattachablemember(req, f):
        uid = f.get('userid', '')
        area = next((a for a in S.areas.values() if a['accesscode'] == f.get('accesscode') and uid in a['members']), None)
        if not area:
            return '2', ''
        expired = '1' if endtime(area['owner']) < time.strftime('%Y-%m-%d %H:%M:%S') else '0'
        files = lambda m: getattr(S, 'drive', {}).get(m, {}).get('items', {}).values()  # the drive module's store
        return '0', ''.join('<member>%s</member>' % (el('userid', m) + el('usedspace', sum(len(n.get('data') or b'') for n in files(m))))
                            for m in area['members']) + el('isexpired', expired)

    @route(routes, '/member/invitetoattachablearea/', 'invitetoattachablearea', '999')
    def invitetoattachablearea(req, f):
        area, code = user_area(f.get('userid', ''), f)
        invitee = f.get('inviteeuserid', '')
        if not area:
            return code, ''
        if area['owner'] != f['userid']:
            return '5', ''
        if not invitee:
            return '255', ''
        if invitee not in S.accounts:
            return '249', ''
        if invitee in area['members']:
            return '501', ''
        area['members'].append(invitee)
        return '0', ''

    @route(routes, '/member/deleteattachableareamember/', 'deleteattachableareamember', '999')
    def deleteattachableareamember(req, f):
        area, code = user_area(f.get('userid', ''), f)
        member = f.get('memberuserid', '')
        if not area:
            return code, ''
        if area['owner'] != f['userid']:
            return '5', ''
        if member == area['owner'] or member not in area['members']:
            return '249', ''
        area['members'].remove(member)
        return '0', ''

    # ---- update feed (HTTP, update.homecloud.example) ----
    def version(text):
        return tuple(int(p) for p in re.findall(r'\d+', text)[:4])

    def feed(req):
        client = req.query.get('v', '').strip('%')
        item = ''
        if version(client) < version(UPDATE_VERSION):
            item = ('<item>%s</item>' % (el('title', 'HomeCloud server ' + UPDATE_VERSION) +
                    el('link', 'http://update.homecloud.example/gus/download/HomeCloudServer_%s.exe' % UPDATE_VERSION) +
                    el('guid', UPDATE_VERSION) + el('description', 'HomeCloud server %s is available (you have %s).' % (UPDATE_VERSION, client))))
        return 200, '<?xml version="1.0" encoding="utf-8"?><rss version="2.0"><channel><title>HomeCloud updates</title>%s</channel></rss>' % item

    def download(req):
        if not req.path.endswith('_%s.exe' % UPDATE_VERSION):
            return 404, b'not found'
        with open(SETUP, 'rb') as f:  # the installer stand-in the build makes (stubs/update)
            data = f.read()
        start = int((re.match(r'bytes=(\d+)-', req.headers.get('Range') or '') or [0, 0])[1])
        if start:
            return 206, data[start:], 'application/octet-stream', {'Content-Range': 'bytes %d-%d/%d' % (start, len(data) - 1, len(data))}
        return 200, data, 'application/octet-stream'
    routes['/gus/homecloudserver/server/'] = feed
    routes['/gus/download/'] = download
