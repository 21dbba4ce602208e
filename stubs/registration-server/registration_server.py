#!/usr/bin/env python3
"""Stand-in for the vendor's registration (licence) server, which LiteRegistrationManager and the
registration dialog (MainWindow) ask.

It always refuses: nobody is active, in the newsletter or registered (api.do?action=isActive,
action=isInNewsletter and checkreg.php answer "false"), no activation code is valid
(action=checkCode answers "provided_code_invalid") and every request for an activation link is refused
(action=requestActivationLink answers "request_invalid").

Start: python3 stubs/registration-server/registration_server.py [port]   (port 0 or none: a free one)
It prints the address to use, e.g. AB_REGISTRATION_SERVER_URL=http://127.0.0.1:8765/
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

REFUSALS = {
    "isActive": "false",
    "isInNewsletter": "false",
    "checkCode": "provided_code_invalid",
    "requestActivationLink": "request_invalid",
}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        action = parse_qs(url.query).get("action", [""])[0]
        answer = "false" if url.path.endswith("checkreg.php") else REFUSALS.get(action, "request_invalid")
        body = answer.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 0
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("AB_REGISTRATION_SERVER_URL=http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()
