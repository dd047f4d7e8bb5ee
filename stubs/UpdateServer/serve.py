#!/usr/bin/env python3
# Stand-in for the vendor's update server (updates.example), which can't be had here.
# Usage: python3 serve.py FOLDER PORT
# Serves the files of FOLDER as the update site's root on 127.0.0.1, for plain paths and for the
# absolute request URIs that arrive through the proxy settings (http_proxy, https_proxy). The
# HTTPS tunnel request (CONNECT) is refused, so the program falls back to HTTP. Port 0 picks a
# free port; the first line printed is the address served.
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
	def translate_path(self, path):
		return super().translate_path(urllib.parse.urlsplit(path).path)

	def do_CONNECT(self):
		self.send_error(405, "No HTTPS here")


folder, port = sys.argv[1], int(sys.argv[2])
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
print(f"http://127.0.0.1:{server.server_address[1]}/", flush=True)
server.serve_forever()
