#!/usr/bin/env bash
# Prepares this machine for the stand-ins (run as root; safe to repeat): a local CA and a server
# certificate for the cloud stand-in (names localhost, 127.0.0.1 and the hosts the code names),
# the CA installed into the system store (Mono's store follows through ca-certificates-mono),
# and those host names pointed at 127.0.0.1. No private key is committed: they are made here.
set -e
here=$(cd "$(dirname "$0")" && pwd)
tls=$here/cloud/tls
hosts="sp.portal.example update.homecloud.example"
mkdir -p "$tls"
if [ ! -f "$tls/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=HomeCloud stand-in CA" \
    -keyout "$tls/ca.key" -out "$tls/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$tls/server.key" -out "$tls/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1%s\n' "$(for h in $hosts; do printf ',DNS:%s' "$h"; done)" > "$tls/ext.cnf"
  openssl x509 -req -in "$tls/server.csr" -CA "$tls/ca.crt" -CAkey "$tls/ca.key" -CAcreateserial -days 3650 \
    -extfile "$tls/ext.cnf" -out "$tls/server.crt" 2>/dev/null
fi
if ! cmp -s "$tls/ca.crt" /usr/local/share/ca-certificates/homecloud-standin.crt; then
  cp "$tls/ca.crt" /usr/local/share/ca-certificates/homecloud-standin.crt
  update-ca-certificates >/dev/null 2>&1 || true
  command -v cert-sync >/dev/null && cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
fi
for h in $hosts; do grep -q " $h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts; done
# The Windows shell stand-in (stubs/shell/explorer.exe): Mono starts a shell-opened name only when
# a file of that name is on PATH, so the names the programs open (the Computer folder, the web page
# the gateway hands out) are made there as links to it. Names Windows cannot hold, so made here.
shell=$here/shell
ln -sf explorer.exe "$shell/::{20d04fe0-3aea-1069-a2d8-08002b30309d}"
mkdir -p "$shell/https:"
ln -sf ../explorer.exe "$shell/https:/sp.portal.example"
