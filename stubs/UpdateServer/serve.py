#!/usr/bin/env python3
# Stand-in for the vendor's update server (updates.example), which can't be had here.
# Usage: python3 serve.py FOLDER PORT [CERT KEY]
# Serves the files of FOLDER as the update site's root on 127.0.0.1, for plain paths and for the
# absolute request URIs that arrive through the proxy settings (http_proxy, https_proxy). With
# CERT and KEY (PEM files of a certificate for updates.example) it also serves the HTTPS tunnel
# request (CONNECT); without them it refuses it. Port 0 picks a free port; the first line printed
# is the address served.
import functools
import http.server
import ssl
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
	def translate_path(self, path):
		return super().translate_path(urllib.parse.urlsplit(path).path)

	def do_CONNECT(self):
		if tls is None:
			return self.send_error(405, "No HTTPS here")
		self.send_response(200, "Connection established")
		self.end_headers()
		# The requests that follow come through TLS on the same connection
		try:
			self.request = tls.wrap_socket(self.connection, server_side=True)
		except ssl.SSLError:
			return  # the client refused the certificate
		self.setup()
		self.close_connection = False


folder, port = sys.argv[1], int(sys.argv[2])
tls = None
if len(sys.argv) > 4:
	tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
	tls.load_cert_chain(sys.argv[3], sys.argv[4])
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
print(f"http://127.0.0.1:{server.server_address[1]}/", flush=True)
server.serve_forever()
