#!/usr/bin/env python3
"""Stand-in for the update server, not the real one: `python3 stubs/servidor.py PORT FOLDER PEM` listens on
127.0.0.1:PORT and answers a GET with the file under FOLDER at the URL's path, whether the request names
a path or, through a proxy, an absolute URL; else 404. Behind a CONNECT (https), the same over TLS with PEM's
key and certificate."""
import http.server, os, ssl, sys, urllib.parse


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

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        Manejador(tls.wrap_socket(self.connection, server_side=True), self.client_address, self.server)


tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(sys.argv[3])
http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Manejador).serve_forever()
