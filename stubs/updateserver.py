#!/usr/bin/env python3
"""Stand-in update server for trying and testing 003: FTP (pyftpdlib) and HTTP (http.server) on
127.0.0.1, both over one folder, so what is published by FTP is read back by HTTP. The FTP user
is the one in Common.Credential. updates/updates.xml starts as an empty root element.

Usage: python3 stubs/updateserver.py FOLDER FTP_PORT HTTP_PORT
"""
import functools
import os
import sys
import threading
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    # Mono's FtpWebRequest asks SIZE without switching to binary first.
    def ftp_SIZE(self, path):
        mode, self._current_type = self._current_type, "i"
        try:
            return super().ftp_SIZE(path)
        finally:
            self._current_type = mode


def main(folder, ftp_port, http_port):
    os.makedirs(os.path.join(folder, "updates"), exist_ok=True)
    xml = os.path.join(folder, "updates", "updates.xml")
    if not os.path.exists(xml):
        with open(xml, "w") as f:
            f.write("<Updates />")
    authorizer = DummyAuthorizer()
    authorizer.add_user("<ftp-user>", "<ftp-password>", folder, perm="elradfmwMT")
    Handler.authorizer = authorizer
    http = ThreadingHTTPServer(("127.0.0.1", http_port),
                               functools.partial(SimpleHTTPRequestHandler, directory=folder))
    threading.Thread(target=http.serve_forever, daemon=True).start()
    FTPServer(("127.0.0.1", ftp_port), Handler).serve_forever()


if __name__ == "__main__":
    main(os.path.abspath(sys.argv[1]), int(sys.argv[2]), int(sys.argv[3]))
