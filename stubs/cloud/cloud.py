#!/usr/bin/env python3
"""Stand-in for the cloud service (portal /member/..., device manager /aae/..., service gateway,
info relay, web relay and update feed), which cannot be had here. Python 3 standard library only.

One process keeps the state (accounts, areas, devices, folders, files) in memory while it runs and
serves it on 127.0.0.1: HTTPS on 443 and 50443 (the server-mode gateway), HTTP on 80. The host names
the code names are pointed at 127.0.0.1 by stubs/setup.sh, which also makes the certificate.

Routes come from the modules beside this file: each has register(routes, state) and adds
{path: handler}; a handler takes a Request and returns (status, body[, content_type[, headers]]).
Paths are matched after repeated slashes are folded and a leading /sg is dropped, longest first.
Settings (environment): CLOUD_TLS_DIR (certificate folder, default tls/ beside this file),
CLOUD_PORTS (default "443,50443,80"; a port under 100 is plain HTTP).
"""
import http.server, os, re, socketserver, ssl, sys, threading, urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
sys.path.insert(0, HERE)


class State:
    """Everything the service knows; modules add their own attributes. Hold lock while changing."""
    def __init__(self):
        self.lock = threading.RLock()


class Request:
    def __init__(self, handler, body):
        parsed = urllib.parse.urlsplit(handler.path)
        path = re.sub('/+', '/', parsed.path)
        if path.startswith('/sg/'):
            path = path[3:]
        self.method, self.path, self.body = handler.command, path, body
        self.query = dict(urllib.parse.parse_qsl(parsed.query, keep_blank_values=True))
        self.raw_query = parsed.query
        self.headers = handler.headers
        self.port = handler.server.server_address[1]
        self.client = handler.client_address[0]
        self.text = body.decode('utf-8', 'replace')


def make_handler(routes):
    class Handler(http.server.BaseHTTPRequestHandler):
        protocol_version = 'HTTP/1.1'

        def _serve(self):
            length = int(self.headers.get('Content-Length') or 0)
            body = self.rfile.read(length) if length else b''
            req = Request(self, body)
            handler = None
            for prefix in sorted(routes, key=len, reverse=True):
                if req.path == prefix or req.path.startswith(prefix.rstrip('/') + '/') or req.path == prefix.rstrip('/'):
                    handler = routes[prefix]
                    break
            try:
                result = handler(req) if handler else (404, b'not found')
            except Exception as exc:  # an error in the stand-in answers 500 and is printed
                import traceback; traceback.print_exc()
                result = (500, str(exc))
            status, out = result[0], result[1]
            ctype = result[2] if len(result) > 2 else 'text/xml; charset=utf-8'
            extra = result[3] if len(result) > 3 else {}
            if isinstance(out, str):
                out = out.encode('utf-8')
            self.send_response(status)
            self.send_header('Content-Type', ctype)
            self.send_header('Content-Length', str(len(out)))
            for k, v in extra.items():
                self.send_header(k, v)
            self.end_headers()
            if self.command != 'HEAD':
                self.wfile.write(out)

        do_GET = do_POST = do_PUT = do_HEAD = _serve

        def log_message(self, fmt, *args):
            sys.stderr.write('cloud %s %s\n' % (self.server.server_address[1], fmt % args))
    return Handler


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    state, routes = State(), {}
    for name in sorted(os.listdir(HERE)):
        if name.endswith('.py') and name != 'cloud.py':
            module = __import__(name[:-3])
            if hasattr(module, 'register'):
                module.register(routes, state)
    tls = os.environ.get('CLOUD_TLS_DIR', os.path.join(HERE, 'tls'))
    ports = [int(p) for p in os.environ.get('CLOUD_PORTS', '443,50443,80').split(',')]
    servers = []
    for port in ports:
        server = Server(('127.0.0.1', port), make_handler(routes))
        if port >= 100:
            ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            ctx.minimum_version = ssl.TLSVersion.TLSv1
            ctx.set_ciphers('DEFAULT:@SECLEVEL=0')
            ctx.load_cert_chain(os.path.join(tls, 'server.crt'), os.path.join(tls, 'server.key'))
            server.socket = ctx.wrap_socket(server.socket, server_side=True)
        servers.append(server)
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print('cloud stand-in listening on', ports, flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
