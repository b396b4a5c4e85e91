# Stand-in lobby server for the Windows Forms lobby client (006_Belrevel/src/Lobby): server list over HTTP, lobby protocol over TCP, 127.0.0.1 only.
"""Usage: python3 lobby_server.py [--http PORT] [--port PORT] [--name GAME]

Prints "http HTTP_PORT lobby TCP_PORT" once both listen (PORT 0 picks a free port).
GET /cgi-bin/lobby_location.pl answers "GAME[127.0.0.1:TCP_PORT]" in Shift_JIS.
TCP: a command is a name line, a count line, then that many argument lines (Shift_JIS).
"""
import argparse
import socketserver
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ENC = "shift_jis"
LOBBY = ""  # default room, every member enters it on login


class State:
    def __init__(self):
        self.lock = threading.RLock()
        self.clients = {}     # handle -> Client
        self.passwords = {}   # handle -> password given at its first login
        self.rooms = {LOBBY: {"password": "", "members": []}}


class Client:
    def __init__(self, wfile):
        self.wfile = wfile
        self.handle = None
        self.status = ""
        self.room = None
        self.host = self.connect = self.start = False
        self.connect_to = None

    def send(self, name, *args):
        data = "".join(s + "\r\n" for s in [name, str(len(args))] + [str(a) for a in args])
        try:
            self.wfile.write(data.encode(ENC, "replace"))
            self.wfile.flush()
        except OSError:
            pass


def broadcast(state, name, *args, to=None, skip=None):
    for c in list(state.clients.values()):
        if c is not skip and (to is None or c.handle in to):
            c.send(name, *args)


def leave_room(state, c):
    room = c.room
    if room is None:
        return
    members = state.rooms[room]["members"]
    members.remove(c.handle)
    c.room = None
    broadcast(state, "quitroom", room, c.handle)
    if room != LOBBY and not members:
        del state.rooms[room]
        broadcast(state, "destroyroom", room)


def enter_room(state, c, room):
    leave_room(state, c)
    state.rooms[room]["members"].append(c.handle)
    c.room = room
    broadcast(state, "joinroom", room, c.handle)


def snapshots(state, c):
    rooms = []
    for name, r in state.rooms.items():
        rooms += ["2", name, "ON" if r["password"] else "OFF", str(len(r["members"]))] + r["members"]
    c.send("room", str(len(state.rooms)), *rooms)
    records = []
    for m in state.clients.values():
        records += ["", m.handle, "host" if m.host else "", "connect" if m.connect else "",
                    "start" if m.start else "", "000000", m.status]
    c.send("member", "7", str(len(state.clients)), *records)
    for m in state.clients.values():
        if m.connect and m.connect_to in state.clients:
            c.send("connect", m.handle, m.connect_to)


class LobbyHandler(socketserver.StreamRequestHandler):
    def read_command(self):
        name = self.rfile.readline()
        if not name:
            return None
        count = int(self.rfile.readline().decode(ENC).strip())
        args = [self.rfile.readline().decode(ENC).rstrip("\r\n") for _ in range(count)]
        return name.decode(ENC).rstrip("\r\n"), args

    def handle(self):
        state = self.server.state
        c = Client(self.wfile)
        try:
            while True:
                cmd = self.read_command()
                if cmd is None:
                    break
                name, a = cmd
                with state.lock:
                    if not self.dispatch(state, c, name, a):
                        break
        except (OSError, ValueError, IndexError):
            pass
        finally:
            with state.lock:
                self.logout(state, c)

    def logout(self, state, c):
        if c.handle and state.clients.get(c.handle) is c:
            leave_room(state, c)
            del state.clients[c.handle]
            broadcast(state, "bye", c.handle)

    def dispatch(self, state, c, name, a):
        if name == "join":
            handle, password, status = a[3], a[4], a[6]
            if c.handle:
                return True
            if not handle:
                c.send("error", "ハンドルを入力してください")
                return False
            if handle in state.clients:
                c.send("error", "そのハンドルは使用中です")
                return False
            if state.passwords.get(handle, password) != password:
                c.send("error", "パスワードが違います")
                return False
            if password:
                state.passwords[handle] = password
            c.handle, c.status = handle, status
            broadcast(state, "join", "", handle, "000000", status)
            state.clients[handle] = c
            c.send("connected")
            snapshots(state, c)
            enter_room(state, c, LOBBY)
            return True
        if not c.handle:
            return name != "bye"
        if name == "bye":
            c.send("bye", c.handle)
            return False
        if name == "send":
            room = state.rooms.get(a[1])
            if room and c.handle in room["members"]:
                broadcast(state, "send", c.handle, a[0], to=room["members"], skip=c)
        elif name == "createroom":
            if a[0] in state.rooms:
                c.send("system", "部屋 " + a[0] + " はもうあります")
            else:
                state.rooms[a[0]] = {"password": a[1], "members": []}
                broadcast(state, "createroom", a[0], "ON" if a[1] else "OFF", a[2])
        elif name == "joinroom":
            room = state.rooms.get(a[1])
            if room is None:
                c.send("system", "部屋 " + a[1] + " はありません")
            elif room["password"] and room["password"] != a[2]:
                c.send("system", "パスワードが違います")
            elif c.room != a[1]:
                enter_room(state, c, a[1])
        elif name == "quitroom":
            if c.room == a[0] and a[0] != LOBBY:
                enter_room(state, c, LOBBY)  # back to the lobby room, as at login
        elif name == "host":
            c.host = True
            broadcast(state, "host", c.handle)
        elif name == "connect":
            c.connect, c.connect_to = True, a[0]
            broadcast(state, "connect", c.handle, a[0])
        elif name == "gamestart":
            c.start = True
            broadcast(state, "gamestart", c.handle)
        elif name == "gameover":
            c.host = c.connect = c.start = False
            c.connect_to = None
            broadcast(state, "gameover", c.handle)
        return True  # "p" (keep-alive) and unknown commands are ignored


class LobbyServer(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--http", type=int, default=18080)
    p.add_argument("--port", type=int, default=15000)
    p.add_argument("--name", default="Lobby")
    args = p.parse_args()

    lobby = LobbyServer(("127.0.0.1", args.port), LobbyHandler)
    lobby.state = State()
    tcp_port = lobby.server_address[1]

    class ListHandler(BaseHTTPRequestHandler):
        def do_GET(self):
            if self.path.split("?")[0] != "/cgi-bin/lobby_location.pl":
                self.send_error(404)
                return
            body = ("%s[127.0.0.1:%d]" % (args.name, tcp_port)).encode(ENC)
            self.send_response(200)
            self.send_header("Content-Type", "text/plain; charset=Shift_JIS")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def log_message(self, *a):
            pass

    http = ThreadingHTTPServer(("127.0.0.1", args.http), ListHandler)
    http.daemon_threads = True
    threading.Thread(target=http.serve_forever, daemon=True).start()
    print("http %d lobby %d" % (http.server_address[1], tcp_port), flush=True)
    try:
        lobby.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
