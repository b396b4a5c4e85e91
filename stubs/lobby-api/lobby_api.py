# Stand-in for the lobby API that the WPF lobby (006_Belrevel/src/Belrevel/Lobby) calls: sign-in, encrypted lobby data, competitions, account changes and the static files; 127.0.0.1 only.
"""Usage: python3 lobby_api.py [--port PORT] [--message-url "PORT;DOMAIN;HOST"] [--write-settings PATH]

Prints "port PORT" once it listens (PORT 0 picks a free one). Users: alice/secret, bob/secret.
--write-settings writes the lobby's settings.dll (this server's URL, encrypted) to PATH, then serves.
"""
import argparse, base64, hashlib, hmac, io, json, os, subprocess, sys, threading, uuid, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

# --- AES-256-CBC with PKCS7 padding, as the lobby decrypts with RijndaelManaged (openssl does it).
def aes_cbc(key, iv, data):
    return subprocess.run(["openssl", "enc", "-aes-256-cbc", "-K", key.hex(), "-iv", iv.hex()],
                          input=data, capture_output=True, check=True).stdout

def key_bytes(key):
    """The lobby's key: UTF-8 of the text over the bytes 1..32."""
    raw = key.encode()[:32]
    return raw + bytes(range(len(raw) + 1, 33))

def encrypt_b64(key, iv_b64, text):
    return base64.b64encode(aes_cbc(key_bytes(key), base64.b64decode(iv_b64), text.encode())).decode()

def sign(values, secret):
    raw = "&".join("%s=%s" % (k, values[k]) for k in sorted(values, key=lambda k: [ord(c) for c in k]))
    return base64.b64encode(hmac.new(secret.encode(), raw.encode(), hashlib.sha1).digest()).decode()

# --- Data.
BLANK_PNG = base64.b64decode("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")
USERS = {"alice": {"Password": "secret", "DisplayName": "Alice", "Point": 1000}, "bob": {"Password": "secret", "DisplayName": "Bob", "Point": 500}}
GAMES = [("slot-ocode-1", "dragon", "Dragon", "Slot", "1.0.2", "dragon-key"),
         ("slot-ocode-2", "fishworld", "Fish World", "All Games", "2.1.0", "fish-key"),
         ("live-ocode-1", "baccarat", "Baccarat", "Live Casino", "1.0.0", "live-key"),
         ("draw-ocode-1", "LuckyDraw", "Lucky Draw", "Additional Games", "1.0.0", "draw-key")]
DATA_VERSION = 5
COMPETITION_START, COMPETITION_END = "2026-01-01T00:00:00Z", "2026-12-31T00:00:00Z"
PARTICIPANTS = [{"Username": u, "DisplayName": u.title(), "CurrencyCode": "USD", "Chance": c, "Order": i + 1}
                for i, (u, c) in enumerate([("alice", 120), ("bob", 80), ("carol", 40)])]
ANNOUNCEMENTS = [{"ID": 1, "Type": "JokerBroadcastLOBBY", "Enable": True, "Popup": False, "Content": "Welcome to the lobby"},
                 {"ID": 2, "Type": "JokerBroadcastMOBILE", "Enable": True, "Popup": False, "Content": "Mobile only"}]
PRIZES = {"completed-1": {"OCode": "prize-tx-1", "Username": "alice", "Display": "Golden Prize", "Value": 250.0, "Data": ["Spring Cup"]}}
lock, sessions, claimed, balances = threading.Lock(), {}, set(), {}

def lobby_data(base):
    games = [{"GameOCode": o, "Code": c, "Name": n, "ImageKeyName": c, "DesktopSdUrl": base + "/packages", "GameHeader": c,
              "DesktopGroup": g, "Version": v, "GameKey": k, "MutexName": c, "Technology": "unity", "Order": i,
              "Enable": True, "Specials": "", "GameDomain": "127.0.0.1", "GamePort": "9933"} for i, (o, c, n, g, v, k) in enumerate(GAMES)]
    setting = {"Categories": {"Slot": {}, "All Games": {}, "Live Casino": {}},
               "CurrencyData": [{"Currency": "USD", "EnableCurency": True, "BalanceFormat": "#,##0.00", "PointFormat": "0",
                                 "BetLimits": {"dragon": [1, 100]}}],
               "EnableCompetitionCategory": [0, 1, 2], "CompetitionConfig": {"Headers": {}, "PageSize": 10},
               "GameIconUrl": base + "/icons", "LiveCasinoIconUrl": base + "/icons/live", "JackpotLink": {"grand": ["dragon", "fishworld"]},
               "EnableDownloadFromCloud": True, "MaxGameCounter": 3, "RefreshTimeThreshold": 10, "TotalKeptPreviousVersion": 1}
    return json.dumps({"Game": games, "SettingData": json.dumps(setting)})

def package(code, version):
    """A game package in the extractor's format: IV, length, then the zip encrypted with the game key."""
    key = next(k for (_, c, _, _, v, k) in GAMES if c == code and v == version)
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        z.writestr("%s/%s.exe" % (code, code), "stand-in game %s %s" % (code, version))
    data, iv = buf.getvalue(), os.urandom(16)
    return iv + len(data).to_bytes(4, "little") + aes_cbc(key_bytes(key), iv, data)

class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def reply(self, status, body=b"", ctype="application/json", headers=()):
        if not isinstance(body, bytes):
            body = (body if isinstance(body, str) else json.dumps(body)).encode()
        self.send_response(status)
        for h in headers:
            self.send_header(*h)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, message):
        self.reply(status, {"Message": message})

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def route(self, method, target=None):
        url = urlsplit(target or self.path)
        parts, query = [unquote(p) for p in url.path.strip("/").split("/")], {k: v[0] for k, v in parse_qs(url.query).items()}
        if target is None and method == "POST":
            raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
            self.body = json.loads(raw) if raw.startswith("{") else {k: v[0] for k, v in parse_qs(raw).items()}
        base = "http://127.0.0.1:%d" % self.server.server_port
        name = "%s_%s" % (method, parts[0].replace("-", "_"))
        handler = getattr(self, name, None)
        if handler is None:
            return self.error(404, "No such resource")
        try:
            handler(parts, query, base)
        except (KeyError, ValueError, StopIteration) as e:
            self.error(400, "Bad request: %s" % e)

    def session(self, ocode):
        with lock:
            s = sessions.get((ocode or "").lower())
        if s is None:
            self.error(401, "Session has expired")
        return s

    def GET_forward(self, parts, query, base):
        self.route("GET", urlsplit(query["url"])._replace(scheme="", netloc="").geturl())

    def POST_game_access(self, parts, query, base):
        if parts[1] == "lobby-sign-in":
            user = USERS.get(self.body.get("UserName", "").lower())
            if user is None or user["Password"] != self.body.get("Password"):
                return self.error(401, "Invalid username or password")
            username, ocode, hash_ = self.body["UserName"].lower(), uuid.uuid4().hex, base64.b64encode(os.urandom(16)).decode()
            with lock:
                sessions[ocode] = {"Username": username, "SessionHash": hash_}
            key = "%s:%s" % (username, ocode)
            announcements = json.dumps([{"Content": base + "/images/announcement.png"}])
            return self.reply(200, {"Username": username, "SessionOCode": ocode, "SessionHash": hash_, "Point": user["Point"],
                                    "GameDataUrl": encrypt_b64(key, hash_, base + "/game-data/lobby"), "Currency": "USD",
                                    "MappingCurrency": "USD", "PointRate": 1, "CurrencyDenom": 1, "PointDenom": 1,
                                    "VersionNumber": DATA_VERSION, "AllowMemberTransfer": True, "LiveCasinoAccess": [], "Announcements": announcements, "MessageURL": self.server.message_url})
        s = self.session(parts[2] if parts[1] == "sign-out" else parts[1])
        if s is None:
            return
        if parts[1] == "sign-out":
            with lock:
                sessions.pop(parts[2].lower(), None)
            return self.reply(200, "")
        if parts[2] == "display-name":
            if query.get("signature") != sign({"DisplayName": self.body.get("DisplayName")}, s["SessionHash"]) or not self.body.get("DisplayName"):
                return self.error(400, "Invalid display name request")
            USERS[s["Username"]]["DisplayName"] = self.body["DisplayName"]
            return self.reply(200, "")
        if parts[2] == "change-password":
            b = self.body
            if query.get("signature") != sign({"CheckOldPassword": str(b.get("CheckOldPassword")), "OldPassword": b.get("OldPassword"), "NewPassword": b.get("NewPassword")}, s["SessionHash"]):
                return self.error(400, "Invalid signature")
            return self.reply(200, str(self.save_password(s["Username"], b)))
        if parts[2] == "transfer":
            b, target = self.body, USERS.get(self.body.get("Username", "").lower())
            if query.get("signature") != sign({"Username": b.get("Username"), "Password": b.get("Password"), "Value": "%.2f" % b.get("Value", 0)}, s["SessionHash"]):
                return self.error(400, "Invalid signature")
            user, value = USERS[s["Username"]], int(b.get("Value", 0))
            if target is None or target["Password"] != b.get("Password") or not 0 < value <= user["Point"]:
                return self.error(400, "Transfer refused")
            user["Point"], target["Point"] = user["Point"] - value, target["Point"] + value
            return self.reply(200, str(user["Point"]))
        self.error(404, "No such resource")

    def save_password(self, username, b):
        """0 = old password wrong, 1 = failed, 2 = saved (SavePasswordStatus)."""
        user = USERS[username]
        if b.get("CheckOldPassword") and b.get("OldPassword") != user["Password"]:
            return 0
        if not b.get("NewPassword"):
            return 1
        user["Password"] = b["NewPassword"]
        return 2

    def GET_game_access(self, parts, query, base):
        s = self.session(parts[1])
        if s is None:
            return
        size, skip = int(query.get("size", 10)), int(query.get("skip", 0))
        page = lambda items: [dict(p, IsOwnerPlayer=p["Username"] == s["Username"]) for p in items[skip:skip + size]]
        competition = {"OCode": "active-1", "Name": "Summer Race", "StartDateUTC": COMPETITION_START, "EndDateUTC": COMPETITION_END,
                       "CurrencyCode": "USD", "Status": "Active", "Prize": [{"PrizeOCode": "p1", "Amount": 250, "Qty": 1, "PrizeName": "Golden Prize", "Position": 1}]}
        answers = {"balance": lambda: USERS[s["Username"]]["Point"],
                   "active-competitions": lambda: page(PARTICIPANTS) if len(parts) > 3 else [competition],
                   "completed-competitions": lambda: [dict(p, WinningAmount=250 if p["Order"] == 1 else 0, PrizeName="Golden Prize" if p["Order"] == 1 else None)
                                                      for p in page(PARTICIPANTS)] if len(parts) > 3 else [dict(competition, OCode="completed-1", Name="Spring Cup", Status="Completed")],
                   "rankings": lambda: [{"OCode": "ranking-1", "Name": "Weekly Ranking", "StartDateUTC": "9999-12-31T00:00:00Z", "EndDateUTC": "9999-12-31T00:00:00Z", "Participants": PARTICIPANTS}],
                   "ranking": lambda: page(PARTICIPANTS)}
        self.reply(200, answers[parts[2]]())

    def GET_game_data(self, parts, query, base):
        s = self.session(query.get("SessionOCode") or query.get("sessionOCode"))
        if s is None:
            return
        key = "%s:%s" % (s["Username"], query.get("SessionOCode", query.get("sessionOCode")).lower())
        if parts[1] == "setting":
            return self.reply(200, encrypt_b64(key, s["SessionHash"], json.dumps({"GameCode": query["GameCode"], "Sound": True})), "text/plain")
        if int(query.get("versionnumber", 0)) == DATA_VERSION:
            return self.reply(304, b"", "text/plain")
        self.reply(200, encrypt_b64(key, s["SessionHash"], lobby_data(base)), "text/plain", [("VersionNumber", str(DATA_VERSION))])

    def GET_prize(self, parts, query, base):
        s = self.session(query.get("sessionOCode"))
        if s is None:
            return
        prize = PRIZES.get(parts[2])
        if prize is None or prize["Username"] != s["Username"]:
            return self.error(404, "No prize")
        self.reply(200, prize)

    def POST_prize(self, parts, query, base):
        s = self.session(self.body.get("sessionOCode"))
        if s is None:
            return
        prize = next((p for p in PRIZES.values() if p["OCode"] == parts[2] and p["Username"] == s["Username"]), None)
        with lock:
            if prize is None or prize["OCode"] in claimed:
                return self.error(400, "Prize cannot be claimed")
            claimed.add(prize["OCode"])
            USERS[s["Username"]]["Point"] += int(prize["Value"])
        self.reply(200, "")

    def POST_person(self, parts, query, base):
        s = self.session(parts[1])
        if s is not None:
            self.reply(200, str(self.save_password(s["Username"], self.body)))

    def POST_store(self, parts, query, base):
        with lock:
            balances[(parts[1], parts[2])] = self.body.get("value")
        self.reply(200, "")

    def GET_app_version(self, parts, query, base):
        self.reply(200, {"Version": "2.0.9", "UpdateRequired": str(query.get("version") != "2.0.9").lower()})

    def GET_broadcast(self, parts, query, base):
        self.reply(200, [{"Content": base + "/images/announcement.png"}])

    def GET_announcement(self, parts, query, base):
        types = query.get("annoucementTypes", "").split(",")
        self.reply(200, [a for a in ANNOUNCEMENTS if a["Type"] in types])

    def GET_icons(self, parts, query, base):
        self.reply(200, BLANK_PNG, "image/png")

    GET_images = GET_icons

    def GET_packages(self, parts, query, base):
        code, version = parts[1], parts[2][len(parts[1]) + 1:-len(".dat")]
        self.reply(200, package(code, version), "application/octet-stream")

def settings_file(url):
    """settings.dll: Base64 of [keyLen][key][ivLen][iv][AES-CBC(url)]."""
    key, iv = os.urandom(32), os.urandom(16)
    return base64.b64encode(bytes([32]) + key + bytes([16]) + iv + aes_cbc(key, iv, url.encode())).decode()

def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--message-url", default="9100;127.0.0.1;127.0.0.1")
    ap.add_argument("--write-settings")
    args = ap.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.message_url = args.message_url
    if args.write_settings:
        with open(args.write_settings, "w") as f:
            f.write(settings_file("http://127.0.0.1:%d/" % server.server_port))
    print("port %d" % server.server_port, flush=True)
    server.serve_forever()

if __name__ == "__main__":
    main()
