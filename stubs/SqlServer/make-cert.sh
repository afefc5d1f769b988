#!/usr/bin/env bash
# SQL Server stand-in: makes its TLS certificate (a local CA and a server certificate for localhost and 127.0.0.1)
# in stubs/SqlServer/cert, and with --trust adds the CA to this machine's trusted certificates (needs root).
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/cert"
mkdir -p "$dir"
cd "$dir"
if [ ! -f server.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SQL Server stand-in CA" -keyout ca.key -out ca.crt \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout server.key -out server.csr 2>/dev/null
  printf "subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n" > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -out server.crt -extfile server.ext 2>/dev/null
fi
if [ "${1:-}" = "--trust" ]; then
  cp ca.crt /usr/local/share/ca-certificates/sqlserver-standin.crt
  update-ca-certificates >/dev/null
fi
echo "$dir"
