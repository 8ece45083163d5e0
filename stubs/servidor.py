#!/usr/bin/env python3
"""Stand-in for the update server, not the real one: `python3 stubs/servidor.py PORT FOLDER` listens on
127.0.0.1:PORT and answers a GET with the file under FOLDER at the request's URL path, whether the request
names a path or, as through a proxy, an absolute URL; 404 when there is none."""
import http.server, os, sys, urllib.parse


class Manejador(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        ruta = os.path.join(sys.argv[2], urllib.parse.urlsplit(self.path).path.lstrip("/"))
        if not os.path.isfile(ruta):
            return self.send_error(404)
        with open(ruta, "rb") as f:
            datos = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(datos)))
        self.end_headers()
        self.wfile.write(datos)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Manejador).serve_forever()
