#!/usr/bin/env python3
# Stand-in for the web server a connection is tested against (GlobalSettings.TargetWebServer, pointed at
# this machine): answers every GET with 200 (a direct connection) or, given a target, with a 302 to it
# (a captive portal). Usage: web.py PORT [REDIRECT-URL]
import http.server
import sys


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if len(sys.argv) > 2:
            self.send_response(302)
            self.send_header("Location", sys.argv[2])
        else:
            self.send_response(200)
        self.end_headers()


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
