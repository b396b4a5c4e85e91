# Stand-in for the update server (a game's server, not rebuilt): serves app-version/{appKey} answers and packages as files from a folder on 127.0.0.1.
import functools, http.server, sys

port, folder = int(sys.argv[1]), sys.argv[2]
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
