#!/usr/bin/env python3
"""Stand-in for the chat server, which cannot be had here.

Usage: chat_server.py PORT USERS_FILE

Listens on 127.0.0.1:PORT. Each line "LOGIN|user|password|mac|version" that a client sends is
checked against USERS_FILE (one user a line: user password level) and answered with
"OK|level" or "FAIL|reason". A connection stays open for further lines.
"""
import socketserver
import sys


def load_users(path):
    users = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            parts = line.split()
            if len(parts) == 3:
                users[parts[0]] = (parts[1], parts[2])
    return users


def answer(line, users):
    parts = line.split("|")
    if len(parts) != 5 or parts[0] != "LOGIN":
        return "FAIL|Bad request"
    user = users.get(parts[1])
    if user is None:
        return "FAIL|Unknown user"
    if user[0] != parts[2]:
        return "FAIL|Wrong password"
    return "OK|" + user[1]


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for raw in self.rfile:
            line = raw.decode("ascii", "replace").strip()
            if line:
                reply = answer(line, load_users(self.server.users_file))
                print(line.split("|")[:2], "->", reply, flush=True)
                self.wfile.write((reply + "\n").encode("ascii"))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    server = Server(("127.0.0.1", int(sys.argv[1])), Handler)
    server.users_file = sys.argv[2]
    load_users(server.users_file)
    print("chat stand-in listening on 127.0.0.1:%s" % sys.argv[1], flush=True)
    server.serve_forever()
