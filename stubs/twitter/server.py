#!/usr/bin/env python3
"""Stand-in for the microblog service that TwitterAPI (stubs/TwitterAPI) talks to, which can't be
had here: the three calls that the client makes, with Basic authentication, statuses kept in
memory, and a placeholder picture for every account.

    python3 stubs/twitter/server.py PORT ACCOUNTS.json

ACCOUNTS.json is a list of {"screen_name", "password", "name", "follows": [screen names]}.
It listens on 127.0.0.1:PORT until it is stopped.
"""
import base64
import json
import struct
import sys
import threading
import time
import zlib
from email.utils import formatdate
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs
from xml.sax.saxutils import escape


def placeholder_png(size=48, rgb=(70, 130, 180)):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + bytes(rgb) * size for _ in range(size))
    header = struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows))
            + chunk(b"IEND", b""))


PICTURE = placeholder_png()
accounts = {}
statuses = []  # (id, screen_name, text, source, time), oldest first
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def signed_in(self):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Basic "):
            try:
                user, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
            except ValueError:
                user, password = None, None
            account = accounts.get(user)
            if account and account["password"] == password:
                return account
        self.send_response(401)
        self.send_header("WWW-Authenticate", 'Basic realm="Twitter API"')
        self.send_header("Content-Length", "0")
        self.end_headers()
        return None

    def reply(self, body, content_type="application/xml; charset=utf-8", status=200):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def base_url(self):
        return "http://%s:%d/" % self.server.server_address[:2]

    def do_POST(self):
        if self.path != "/statuses/update.xml":
            return self.reply("<error>Not found</error>", status=404)
        account = self.signed_in()
        if not account:
            return
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"))
        text = form.get("status", [""])[0]
        source = form.get("source", ["web"])[0]
        with lock:
            status = (len(statuses) + 1, account["screen_name"], text, source, time.time())
            statuses.append(status)
        self.reply("<status><id>%d</id><text>%s</text><source>%s</source><user><screen_name>%s</screen_name>"
                   "</user></status>" % (status[0], escape(text), escape(source), escape(status[1])))

    def do_GET(self):
        if self.path.startswith("/images/"):
            return self.reply(PICTURE, "image/png")
        if self.path not in ("/statuses/friends_timeline.rss", "/statuses/friends.xml"):
            return self.reply("<error>Not found</error>", status=404)
        account = self.signed_in()
        if not account:
            return
        if self.path == "/statuses/friends.xml":
            users = "".join(
                "<user><name>%s</name><screen_name>%s</screen_name><profile_image_url>%simages/%s.png"
                "</profile_image_url></user>" % (escape(accounts[name]["name"]), escape(name), self.base_url(), escape(name))
                for name in account["follows"] if name in accounts)
            return self.reply("<users>%s</users>" % users)
        authors = {account["screen_name"]} | set(account["follows"])
        with lock:
            shown = [s for s in reversed(statuses) if s[1] in authors]
        items = "".join(
            "<item><title>{0}</title><description>{0}</description><pubDate>{1}</pubDate>"
            "<guid>{2}statuses/{3}</guid><link>{2}statuses/{3}</link></item>".format(
                escape("%s: %s" % (s[1], s[2])), formatdate(s[4], usegmt=True), self.base_url(), s[0])
            for s in shown)
        self.reply('<?xml version="1.0" encoding="UTF-8"?><rss version="2.0"><channel><title>%s and friends</title>'
                   "<link>%s</link><description>Statuses of %s and those it follows</description>%s</channel></rss>"
                   % (escape(account["screen_name"]), self.base_url(), escape(account["screen_name"]), items),
                   "application/rss+xml; charset=utf-8")


if __name__ == "__main__":
    with open(sys.argv[2], encoding="utf-8") as f:
        accounts = {a["screen_name"]: a for a in json.load(f)}
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
