#!/usr/bin/env python3
"""Stand-in for the Google Analytics collect endpoint and the BigData service, which can't be had here.

Listens on localhost:8090, answers 200 to every POST and prints its path, the headers that matter
and its body, so a run shows what was sent.
"""
import http.server


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        print("POST", self.path)
        for name in ("Content-Type", "X-App-Id"):
            if name in self.headers:
                print(f"  {name}: {self.headers[name]}")
        print(" ", body.decode("utf-8", "replace"), flush=True)
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, *args):
        pass


http.server.HTTPServer(("localhost", 8090), Handler).serve_forever()
