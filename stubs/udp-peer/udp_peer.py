# Stand-in for an update peer of the lobby's network: prints each UDP datagram (UpdateNetworkManager's "LOBBY|machine"); 127.0.0.1 only.
"""Usage: python3 udp_peer.py [--port N]   (default 15300, the lobby's UpdateBroadcastPort; prints "listening HOST PORT")"""
import socket
import sys


def main():
    port = int(sys.argv[sys.argv.index('--port') + 1]) if '--port' in sys.argv else 15300
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(('127.0.0.1', port))
    print('listening', *sock.getsockname(), flush=True)
    while True:
        data, peer = sock.recvfrom(65536)
        print(peer[0], peer[1], data.decode('utf-8', 'replace'), flush=True)


if __name__ == '__main__':
    main()
