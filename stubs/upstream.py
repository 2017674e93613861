#!/usr/bin/env python3
"""Stand-in for the upstream platform that SpyManager reports to (the Up*/Upload*/*Task* URLs in App.config).
Listens on 127.0.0.1:9000 (or the port given as the first argument), prints one line per request
(method, path with query, body) and answers 200 with a JSON object of what it received."""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def answer(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        print(f"{self.command} {self.path} {body}", flush=True)
        data = json.dumps({"path": self.path, "body": body}, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = answer

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 9000), Handler).serve_forever()
