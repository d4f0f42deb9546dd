#!/usr/bin/env python3
"""Stand-in for the HR web API (it can't be had here).

    python3 stubs/api/server.py PORT KEY MIN_VERSION FOLDER

Every request must carry the header key=KEY (else status 300) and a header version not lower than
MIN_VERSION (else 301). GET test/ answers 200, GET compteurliste/ the counters of data.json. A PUT
to a synchronisation path keeps the JSON it carries as FOLDER/<path>.json; exportabsence/ and
exportmaladie/ answer, for the bases asked, the absences or illnesses that data.json holds.
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
SYNCHRO = ("societesynchro", "genericsynchro", "etabsynchro", "holysynchro", "usersynchro",
           "eventsynchro", "compteursynchro", "erreurlog")
EXPORTS = {"exportabsence": "absences", "exportmaladie": "maladies"}


def version(text):
    return tuple(int(part) for part in text.split(".") if part.isdigit())


class Api(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=None):
        data = b"" if body is None else json.dumps(body, ensure_ascii=False, separators=(",", ":")).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length", 0)))
        data = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            data += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return data

    def path_if_allowed(self):
        if self.headers.get("key") != self.server.key:
            self.answer(300)
        elif version(self.headers.get("version", "")) < self.server.min_version:
            self.answer(301)
        else:
            return self.path.strip("/")

    def do_GET(self):
        path = self.path_if_allowed()
        if path == "test":
            self.answer(200)
        elif path == "compteurliste":
            self.answer(200, self.server.data["compteurs"])
        elif path is not None:
            self.answer(404)

    def do_PUT(self):
        data = self.body()
        path = self.path_if_allowed()
        if path is None:
            return
        # PutAsJsonAsync of a string: the body is a JSON string holding the program's JSON.
        received = json.loads(json.loads(data.decode("utf-8")))
        if path in SYNCHRO:
            with open(os.path.join(self.server.folder, path + ".json"), "w", encoding="utf-8") as f:
                json.dump(received, f, ensure_ascii=False, indent=1)
            self.answer(200)
        elif path in EXPORTS:
            lines = self.server.data[EXPORTS[path]]
            bases = [item["namebase"] for item in received]
            self.answer(200, {base: lines[base] for base in bases if base in lines})
        else:
            self.answer(404)


if __name__ == "__main__":
    port, key, min_version, folder = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
    os.makedirs(folder, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", port), Api)
    server.key, server.min_version, server.folder = key, version(min_version), folder
    with open(os.path.join(HERE, "data.json"), encoding="utf-8") as f:
        server.data = json.load(f)
    print("API stand-in on http://127.0.0.1:%d/" % port, flush=True)
    server.serve_forever()
