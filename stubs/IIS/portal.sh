#!/usr/bin/env bash
# IIS stand-in for the licence portal: serves the site folder ($1, default LicencePortal, built) on http://127.0.0.1:$2
# (default 5104) with Mono's ASP.NET (fastcgi-mono-server4) behind nginx, until stopped. MONO_IOMAP lets the portal's
# Windows paths (Server.MapPath("~") + @"\App_Data\...") reach its files.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
site="$(cd "${1:-$root/LicencePortal}" && pwd)"
port="${2:-5104}"
fastcgi="$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
run="$(mktemp -d)"
sed "s/127.0.0.1:5104/127.0.0.1:$port/; s/127.0.0.1:9000/127.0.0.1:$fastcgi/; s|root LicencePortal|root $site|" "$root/stubs/IIS/portal.conf" > "$run/nginx.conf"
MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$site" --socket=tcp:127.0.0.1:"$fastcgi" &
mono=$!
until (exec 3<>"/dev/tcp/127.0.0.1/$fastcgi") 2>/dev/null; do kill -0 $mono; sleep 0.2; done
nginx -p "$run" -c "$run/nginx.conf" -g 'daemon off;' &
web=$!
trap 'kill $mono $web 2>/dev/null; wait $mono $web 2>/dev/null; rm -rf "$run"' EXIT
trap exit TERM INT
wait $web
