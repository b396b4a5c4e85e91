# Stand-in for the lobby's message server (module 2, Belrevel.LobbyService), for the lobby and its tests; 127.0.0.1 only.
"""Stand-in lobby message server, on the frames of message_server.py.

Requests of module 2: 1 Register (RegisterData token and platform, then SessionInfo; status 1
when the token is empty), 2 SendAck, 3 Refresh (answered with RefreshData: the points last
pushed to that connection). Other modules or actions get status 2.

Pushes are typed on stdin, one per line, and go to every registered connection:
  announce TEXT | message TEXT | command TEXT | jackpot TIMEOUT CODE=POINTS... | gamejackpot
  | luckydraw VALUE POSTLINK DISPLAY IMAGELINK | point CURRENT CHANGE NOTIFY(0/1) | quit REASON
  | refresh POINTS | session TYPE(0-5) [REASON] | prize OCODE TYPE VALUE | competition NAME
  | winner PRIZENAME | drop (closes all connections)
Usage: python3 lobby_server.py [--port N]   (0 or none: a free port; prints "listening HOST PORT")
"""
import secrets
import socket
import struct
import time

from message_server import Connection, connections, connections_lock, frame, get_string, main, payload, read_exactly

MODULE = 2
REGISTER, SEND_ACK, REFRESH = 1, 2, 3
PUSHES = {'announce': 1, 'message': 2, 'command': 3, 'jackpot': 4, 'luckydraw': 5, 'gamejackpot': 6,
          'point': 7, 'quit': 8, 'refresh': 9, 'session': 10, 'prize': 11, 'competition': 12, 'winner': 13}
OK, FAILED, UNKNOWN = 0, 1, 2


class LobbyConnection(Connection):
    def __init__(self, sock):
        super().__init__(sock)
        self.points = 0

    def handle(self, module, action, body):
        if module != MODULE:
            return UNKNOWN, b''
        if action == REGISTER:
            try:
                token = get_string(body)
            except (EOFError, UnicodeDecodeError):
                return FAILED, b''
            if not token:
                return FAILED, b''
            self.token = token
            print('registered', token, flush=True)
            return OK, b''
        if action == SEND_ACK:
            return OK, b''
        if action == REFRESH:
            return OK, payload(('l', self.points))
        return UNKNOWN, b''


def build(conn, words, rest):
    """The payload of one push, in the field order of the Belrevel.LobbyService models."""
    name = words[0]
    if name in ('announce', 'message', 'command', 'quit', 'competition', 'winner'):
        return payload(('s', rest))
    if name == 'gamejackpot':
        return b''
    if name == 'jackpot':
        ticks = int((time.time() + 62135596800) * 10 ** 7)
        pairs = [w.split('=') for w in words[2:]]
        out = payload(('l', ticks)) + struct.pack('<ii', int(words[1]), len(pairs))
        return out + b''.join(payload(('s', code), ('l', int(points))) for code, points in pairs)
    if name == 'luckydraw':
        return payload(('s', secrets.token_hex(8)), ('s', conn.token), ('s', words[2]), ('s', words[3]),
                       ('s', words[4]), ('d', words[1]))
    if name == 'point':
        conn.points = int(words[1])
        return payload(('l', conn.points), ('l', int(words[2])), ('b', words[3] == '1'))
    if name == 'refresh':
        conn.points = int(words[1])
        return payload(('l', conn.points))
    if name == 'session':
        return struct.pack('<i', int(words[1])) + payload(('s', rest.split(None, 1)[1] if len(words) > 2 else None))
    if name == 'prize':
        return payload(('s', words[1]), ('s', words[2]), ('d', words[3]))
    raise ValueError('unknown command ' + name)


def push(command):
    words = command.split()
    if not words:
        return
    rest = command.split(None, 1)[1] if len(words) > 1 else ''
    with connections_lock:
        targets = [c for c in connections if words[0] == 'drop' or c.token]
    for conn in targets:
        try:
            if words[0] == 'drop':
                conn.sock.shutdown(socket.SHUT_RDWR)
            else:
                conn.send(frame(0, PUSHES.get(words[0], 0), build(conn, words, rest), game_code='Lobby', module=MODULE))
        except (OSError, IndexError, ValueError) as error:
            print('push failed:', error, flush=True)
            return
    print('pushed', words[0], 'to', len(targets), flush=True)


if __name__ == '__main__':
    main(LobbyConnection, push)
