# Stand-in for the messaging server (module 4 of Belrevel.Common's wire format), for 008 and its tests; 127.0.0.1 only.
"""Stand-in message server.

Frames: int32 LE body length, then body = int64 id, byte module, byte action, byte version,
byte status, string game code, payload (rest). Strings: int32 LE UTF-8 byte count (-1 = null)
then the bytes; long int64 LE; bool one byte; decimal as its text. Pushes have id 0.

Requests of module 4: 1 Register (RegisterData: token, client platform; status 1 when the token
is empty), 2 RemoveToken, 3 SendAck. Other modules or actions get status 2.

Pushes are typed on stdin, one per line, and go to every registered connection:
  announce TEXT | signedoff | point POINTS ADDITIONAL POPUP(0/1) | renew USERNAME POINT
  | luckydraw VALUE POSTLINK DISPLAY IMAGELINK | drop (closes all connections)
Usage: python3 message_server.py [--port N]   (0 or none: a free port; prints "listening HOST PORT")
"""
import io
import secrets
import socket
import struct
import sys
import threading

MODULE = 4
REGISTER, REMOVE_TOKEN, SEND_ACK = 1, 2, 3
ANNOUNCE, SIGNED_OFF, POINT_UPDATED, TOKEN_RENEWED, LUCKY_DRAW = 1, 2, 3, 4, 5
OK, FAILED, UNKNOWN = 0, 1, 2


def put_string(out, value):
    if value is None:
        out.write(struct.pack('<i', -1))
    else:
        data = value.encode('utf-8')
        out.write(struct.pack('<i', len(data)) + data)


def get_string(inp):
    (length,) = struct.unpack('<i', read_exactly(inp, 4))
    return None if length == -1 else read_exactly(inp, length).decode('utf-8')


def read_exactly(inp, count):
    data = inp.read(count)
    if len(data) != count:
        raise EOFError
    return data


def frame(msg_id, action, payload=b'', status=OK, version=0, game_code='Messaging', module=MODULE):
    body = io.BytesIO()
    body.write(struct.pack('<qBBBB', msg_id, module, action, version, status))
    put_string(body, game_code)
    body.write(payload)
    data = body.getvalue()
    return struct.pack('<i', len(data)) + data


def payload(*fields):
    out = io.BytesIO()
    for kind, value in fields:
        if kind == 's':
            put_string(out, value)
        elif kind == 'l':
            out.write(struct.pack('<q', value))
        elif kind == 'b':
            out.write(struct.pack('<?', value))
        elif kind == 'd':
            put_string(out, str(value))
    return out.getvalue()


class Connection:
    def __init__(self, sock):
        self.sock, self.token, self.lock = sock, None, threading.Lock()

    def send(self, data):
        with self.lock:
            self.sock.sendall(data)

    def serve(self):
        inp = self.sock.makefile('rb')
        try:
            while True:
                (length,) = struct.unpack('<i', read_exactly(inp, 4))
                body = io.BytesIO(read_exactly(inp, length))
                msg_id, module, action, version, _ = struct.unpack('<qBBBB', body.read(12))
                game_code = get_string(body)
                status, answer = self.handle(module, action, body)
                self.send(frame(msg_id, action, answer, status, version, game_code, module))
        except (EOFError, OSError):
            pass
        finally:
            with connections_lock:
                connections.discard(self)
            self.sock.close()

    def handle(self, module, action, body):
        """The status and the answer's payload for one request."""
        if module != MODULE:
            return UNKNOWN, b''
        if action == REGISTER:
            try:
                token, platform = get_string(body), get_string(body)
            except (EOFError, UnicodeDecodeError):
                return FAILED, b''
            if not token:
                return FAILED, b''
            self.token = token
            print('registered', token, platform or '-', flush=True)
            return OK, b''
        if action == REMOVE_TOKEN:
            self.token = None
            return OK, b''
        if action == SEND_ACK:
            return OK, b''
        return UNKNOWN, b''


def push(command):
    words = command.split()
    if not words:
        return
    with connections_lock:
        targets = [c for c in connections if words[0] == 'drop' or c.token]
    for conn in targets:
        try:
            if words[0] == 'drop':
                conn.sock.shutdown(socket.SHUT_RDWR)
            elif words[0] == 'announce':
                conn.send(frame(0, ANNOUNCE, payload(('s', command.split(None, 1)[1] if len(words) > 1 else ''))))
            elif words[0] == 'signedoff':
                conn.send(frame(0, SIGNED_OFF))
            elif words[0] == 'point':
                conn.send(frame(0, POINT_UPDATED, payload(('s', conn.token), ('l', int(words[1])), ('l', int(words[2])), ('b', words[3] == '1'))))
            elif words[0] == 'renew':
                conn.token = secrets.token_hex(8)
                conn.send(frame(0, TOKEN_RENEWED, payload(('s', words[1]), ('s', conn.token), ('l', int(words[2])),
                                                          ('s', secrets.token_hex(16)), ('s', None), ('s', None))))
            elif words[0] == 'luckydraw':
                conn.send(frame(0, LUCKY_DRAW, payload(('s', secrets.token_hex(8)), ('s', conn.token), ('s', words[2]),
                                                       ('s', words[3]), ('s', words[4]), ('d', words[1]))))
            else:
                print('unknown command', words[0], flush=True)
                return
        except (OSError, IndexError, ValueError) as error:
            print('push failed:', error, flush=True)
    print('pushed', words[0], 'to', len(targets), flush=True)


connections, connections_lock = set(), threading.Lock()


def main(connection=Connection, push=push):
    """Serves connections of the given class and hands each line of stdin to push."""
    port = int(sys.argv[sys.argv.index('--port') + 1]) if '--port' in sys.argv else 0
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', port))
    server.listen()
    print('listening', *server.getsockname(), flush=True)

    def accept():
        while True:
            sock, _ = server.accept()
            conn = connection(sock)
            with connections_lock:
                connections.add(conn)
            threading.Thread(target=conn.serve, daemon=True).start()

    threading.Thread(target=accept, daemon=True).start()
    for line in sys.stdin:
        push(line.strip())


if __name__ == '__main__':
    main()
