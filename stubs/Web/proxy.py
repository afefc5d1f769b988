# The maker's web servers (the code's fixed outside addresses, e.g. http://www.provider.example/config.xml and the EULA files
# on https://www.vendor.example): an HTTP proxy that serves the files of its data folder by host and path, data/<host>/<path>;
# https:// through CONNECT, ending TLS with a certificate for the host signed by the SQL Server stand-in's CA (trusted by
# stubs/SqlServer/make-cert.sh --trust). An unknown host or path gets 404.
# Run: python3 stubs/Web/proxy.py [port, default 5106]; clients reach it through HTTP_PROXY / HTTPS_PROXY.
import http.server
import os
import ssl
import subprocess
import sys
import threading
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = os.path.join(HERE, "data")
CERTS = os.path.join(HERE, "cert")
CA = subprocess.run(["bash", os.path.join(HERE, "..", "SqlServer", "make-cert.sh")], check=True,
                    capture_output=True, text=True).stdout.strip()
issuing = threading.Lock()


def context_for(host):
    """A TLS server context with a certificate for host, made once and kept in cert/."""
    with issuing:
        os.makedirs(CERTS, exist_ok=True)
        key, crt = os.path.join(CERTS, "host.key"), os.path.join(CERTS, host + ".crt")
        if not os.path.exists(key):
            subprocess.run(["openssl", "genrsa", "-out", key, "2048"], check=True, capture_output=True)
        if not os.path.exists(crt):
            ext = os.path.join(CERTS, host + ".ext")
            with open(ext, "w") as f:
                f.write("subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n" % host)
            csr = subprocess.run(["openssl", "req", "-new", "-key", key, "-subj", "/CN=" + host], check=True,
                                 capture_output=True).stdout
            subprocess.run(["openssl", "x509", "-req", "-CA", os.path.join(CA, "ca.crt"), "-CAkey", os.path.join(CA, "ca.key"),
                            "-CAcreateserial", "-days", "3650", "-extfile", ext, "-out", crt], input=csr, check=True,
                           capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(crt, key)
    return context


class Proxy(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel_host = None

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = self.tunnel_host or url.hostname or ""
        path = os.path.join(DATA, host, urllib.parse.unquote(url.path).lstrip("/"))
        if not host or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        host = self.path.rsplit(":", 1)[0]
        if not os.path.isdir(os.path.join(DATA, host)):
            self.send_error(404)
            return
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        self.close_connection = True
        try:
            tls = context_for(host).wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError):
            return
        Tunnel = type("Tunnel", (Proxy,), {"tunnel_host": host})
        Tunnel(tls, self.client_address, self.server)


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5106), Proxy).serve_forever()
