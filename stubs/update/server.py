#!/usr/bin/env python3
"""Stand-in for the update server (it can't be had here).

    python3 stubs/update/server.py PORT VERSION

Serves /update.xml, naming VERSION and the zip's address, and that zip, which holds
InstallattionPelvaRix.msi (a placeholder: Windows Installer isn't here either, see stubs/msiexec).
Point the program's setting UpdateUrl at http://127.0.0.1:PORT/update.xml.
"""
import io, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Update(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        port = self.server.server_address[1]
        if self.path == "/update.xml":
            body = ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<update>\n  <Version>%s</Version>\n"
                    "  <BaseUri>http://127.0.0.1:%d/PelvaRix.zip</BaseUri>\n</update>\n"
                    % (self.server.version, port)).encode("utf-8")
        elif self.path == "/PelvaRix.zip":
            buffer = io.BytesIO()
            with zipfile.ZipFile(buffer, "w") as archive:
                archive.writestr("InstallattionPelvaRix.msi", "placeholder installer, version %s\n" % self.server.version)
            body = buffer.getvalue()
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Update)
    server.version = sys.argv[2]
    print("update stand-in on http://127.0.0.1:%s/update.xml" % sys.argv[1], flush=True)
    server.serve_forever()
