#!/usr/bin/env python3
"""Stand-in for the RemoteCenter license server, for this machine only (127.0.0.1).

It always refuses activation: each key gets ATTEMPTS_LIMIT refusals with the attempts left, then
rate_limited with retry_after until RETRY_AFTER seconds pass. It grants no license, so the client
never sends it security events or blocks: every other path answers 404.
Usage: license-server.py [port]   (client setting: RC_LICENSE_BASE_URL=http://127.0.0.1:PORT)
"""
import json, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ATTEMPTS_LIMIT, RETRY_AFTER = 3, 30
attempts = {}  # key -> (refusals so far, time the lock ends)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if not self.path.endswith("/api/license/activate.php"):
            self.send_error(404)
            return
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        key = str(body.get("license_key", ""))
        count, locked_until = attempts.get(key, (0, 0))
        if locked_until and time.time() >= locked_until:
            count, locked_until = 0, 0
        if count >= ATTEMPTS_LIMIT:
            locked_until = locked_until or time.time() + RETRY_AFTER
            reply = {"success": False, "status": "rate_limited", "message": "Limite de tentativas excedido.",
                     "retry_after": int(locked_until - time.time()) + 1}
        else:
            count += 1
            reply = {"success": False, "status": "invalid", "message": "Licença inválida ou não encontrada.",
                     "attempts_remaining": ATTEMPTS_LIMIT - count, "attempts_limit": ATTEMPTS_LIMIT}
        attempts[key] = (count, locked_until)
        data = json.dumps(reply).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8099), Handler).serve_forever()
