#!/usr/bin/env python3
"""Stand-in for the Google Drive API, for local runs and tests only (not Google's code).

Serves GET <any base>/files/<id>?alt=media with the file named <id> in FOLDER, any other
GET or HEAD /<name> as a plain download of FOLDER/<name> (installer URLs), and POST /token
as the OAuth token endpoint that a service-account file's token_uri names.

    python3 stubs/drive_stand_in.py FOLDER PORT
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlparse

FOLDER = sys.argv[1]
PORT = int(sys.argv[2])


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get('Content-Length') or 0))
        if urlparse(self.path).path != '/token':
            return self.reply(404, b'not found')
        token = {'access_token': 'stand-in-token', 'token_type': 'Bearer', 'expires_in': 3600}
        self.reply(200, json.dumps(token).encode(), 'application/json')

    def do_GET(self):
        self.send_file(with_body=True)

    def do_HEAD(self):
        self.send_file(with_body=False)

    def send_file(self, with_body):
        name = os.path.basename(unquote(urlparse(self.path).path))
        path = os.path.join(FOLDER, name)
        if not name or not os.path.isfile(path):
            return self.reply(404, b'not found', with_body=with_body)
        with open(path, 'rb') as f:
            self.reply(200, f.read(), 'application/octet-stream', with_body)

    def reply(self, status, body, content_type='text/plain', with_body=True):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        if with_body:
            self.wfile.write(body)


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
