# The maker's codes service (CodesJSON of the licence portal), a licence server that makes the A and C codes of licences:
# its stand-in always refuses, and no code is ever made. Run: python3 stubs/CodesService/codes.py [port, default 5105]
import http.server
import sys


class Refuse(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        body = b'{"error":"refused: no licence codes are made"}'
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5105), Refuse).serve_forever()
