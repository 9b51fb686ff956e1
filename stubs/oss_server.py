#!/usr/bin/env python3
# Stand-in for the Aliyun OSS service, for local runs and tests: python3 stubs/oss_server.py PORT ROOT
# listens on 127.0.0.1:PORT, stores each PUT body at ROOT/<bucket>/<key> and answers 200 with the body's MD5 as ETag.
# A request line with a whole address (as a proxy receives it) is stored the same way, so it serves as the proxy too.
# Each request line is logged; other methods get the library's default answer.
import hashlib, os, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_PUT(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        key = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).lstrip("/")
        target = os.path.join(sys.argv[2], key)
        os.makedirs(os.path.dirname(target), exist_ok=True)
        with open(target, "wb") as f:
            f.write(body)
        self.send_response(200)
        self.send_header("ETag", '"%s"' % hashlib.md5(body).hexdigest().upper())
        self.send_header("Content-Length", "0")
        self.end_headers()


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
