#!/usr/bin/env python3
"""A stand-in for the cloud storage service, for the tests and the example; not the real service.

It serves what the callers in 001_CloudConnect send: the service portal and the service gateway
(sign-in), on a TLS port and through an HTTP proxy on a plain port that answers CONNECT for any
host. Its accounts are in accounts.json beside it; the program's SID and ProgKey are read from
002's Properties/Resources.resx. At start it makes a self-signed certificate in the state folder
and has Mono trust it with `cert-sync --user`.

    python3 stubs/cloud/server.py --state DIR --tls-port 8443 --http-port 8080
"""
import argparse
import base64
import hashlib
import hmac
import http.server
import json
import os
import re
import secrets
import ssl
import subprocess
import threading
import urllib.parse
import xml.etree.ElementTree as ET

HERE = os.path.dirname(os.path.abspath(__file__))
RESX = os.path.join(HERE, "..", "..", "002_CloudConnect", "src", "CloudConnect", "Properties", "Resources.resx")


def program_keys():
    values = {d.get("name"): d.findtext("value") for d in ET.parse(RESX).getroot().iter("data")}
    return {values["SID"]: values["ProgKey"]}


def des3_decrypt(key, data):
    """3DES-ECB with PKCS7 padding, as the program's Des3 class; None when it doesn't decrypt."""
    done = subprocess.run(["openssl", "enc", "-d", "-des-ede3", "-nosalt", "-K", key.hex()],
                          input=data, capture_output=True)
    return done.stdout if done.returncode == 0 else None


def xml_reply(root, fields):
    return "<%s>%s</%s>" % (root, "".join("<%s>%s</%s>" % (k, v, k) for k, v in fields), root)


class Cloud:
    def __init__(self, state, tls_port, http_port):
        self.state = state
        self.tls_port = tls_port
        self.http_port = http_port
        with open(os.path.join(HERE, "accounts.json")) as f:
            self.accounts = json.load(f)
        self.programs = program_keys()
        self.tokens = {}
        self.lock = threading.Lock()

    # Portal: POST /member/requestservicegateway/
    def request_service_gateway(self, body):
        req = ET.fromstring(body)
        account = self.accounts.get(req.findtext("userid"))
        if account is None or account["password"] != req.findtext("hashpwd"):
            return xml_reply("requestservicegateway", [("status", 2)])
        gateway = "wesservicegateway" if account["private"] else "servicegateway"
        return xml_reply("requestservicegateway", [("status", 0), (gateway, "localhost:%d" % self.tls_port)])

    def signature_ok(self, headers):
        sid = re.search(r"sid=([^;]*)", headers.get("Cookie", ""))
        auth = dict(re.findall(r'(\w+)="([^"]*)"', headers.get("Authorization", "")))
        key = self.programs.get(sid.group(1)) if sid else None
        if key is None or auth.get("signature_method") != "HMAC-SHA1":
            return None
        text = "nonce=%s&signature_method=HMAC-SHA1&timestamp=%s" % (auth.get("nonce"), auth.get("timestamp"))
        digest = hmac.new(key.encode(), urllib.parse.quote(text, safe="").encode(), hashlib.sha1).digest()
        return key if hmac.compare_digest(base64.b64encode(digest).decode(), auth.get("signature", "")) else None

    # Gateway: POST /member/requesttoken/
    def request_token(self, headers, body):
        failed = xml_reply("aaa", [("status", 2)])
        key = self.signature_ok(headers)
        if key is None:
            return failed
        req = ET.fromstring(body)
        user = req.findtext("userid")
        account = self.accounts.get(user)
        if account is None:
            return failed
        if account["private"]:
            sent = des3_decrypt(key.encode(), base64.b64decode(req.findtext("symmetrypwd") or ""))
            if sent is None or sent.decode("utf-8", "replace") != account["password"]:
                return failed
        else:
            if req.findtext("password") != hashlib.md5(account["password"].lower().encode()).hexdigest().upper():
                return failed
            with self.lock:
                if account["codes"]:
                    code = req.findtext("auxpassword")
                    if code not in account["codes"]:
                        return xml_reply("aaa", [("status", 504)])
                    account["codes"].remove(code)
        token = secrets.token_hex(16)
        self.tokens[token] = user
        package = account["package"]
        share = package["Create_Public_Share"]
        here = "localhost:%d" % self.tls_port
        return xml_reply("aaa", [
            ("status", 0), ("token", token), ("inforelay", here),
            ("filerelay", "localhost:%d" % self.http_port), ("webrelay", here),
            ("package", "".join("<%s>%s</%s>" % (k, package[k], k) for k in ("display", "maxbackuppc", "expire", "sharegroup"))
             + '<featurelist><feature name="Create_Public_Share" enable="%d"><property value="%d"/></feature></featurelist>' % (share, share))])


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    cloud = None
    context = None

    def log_message(self, *args):
        pass

    def reply(self, code, data, content_type="text/xml; charset=utf-8"):
        if isinstance(data, str):
            data = data.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def route(self):
        url = urllib.parse.urlsplit(self.path)
        return url.path, {k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()}

    def do_CONNECT(self):
        # The proxy: whatever the host, the tunnel ends here and this server answers.
        self.send_response(200, "Connection established")
        self.send_header("Content-Length", "0")
        self.end_headers()
        self.close_connection = True
        Handler(self.context.wrap_socket(self.connection, server_side=True), self.client_address, self.server)

    def do_POST(self):
        path, query = self.route()
        if path == "/member/requestservicegateway/":
            return self.reply(200, self.cloud.request_service_gateway(self.body()))
        if path == "/member/requesttoken/":
            return self.reply(200, self.cloud.request_token(self.headers, self.body()))
        self.reply(404, "")


class TlsServer(http.server.ThreadingHTTPServer):
    daemon_threads = True

    def finish_request(self, request, client_address):
        request.settimeout(60)
        super().finish_request(Handler.context.wrap_socket(request, server_side=True), client_address)


def certificate(state):
    cert, key = os.path.join(state, "cert.pem"), os.path.join(state, "key.pem")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-keyout", key, "-out", cert, "-subj", "/CN=cloud stand-in %s" % secrets.token_hex(4),
                        "-addext", "subjectAltName=DNS:localhost,DNS:sp.cloudportal.example"],
                       check=True, capture_output=True)
    # A subject of its own: cert-sync drops a new certificate whose subject an old one had.
    subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the cloud storage service.")
    parser.add_argument("--state", required=True, help="folder for the certificate and what is uploaded")
    parser.add_argument("--tls-port", type=int, default=8443)
    parser.add_argument("--http-port", type=int, default=8080)
    args = parser.parse_args()
    os.makedirs(args.state, exist_ok=True)
    Handler.context = certificate(args.state)
    Handler.cloud = Cloud(args.state, args.tls_port, args.http_port)
    tls = TlsServer(("localhost", args.tls_port), Handler)
    plain = http.server.ThreadingHTTPServer(("localhost", args.http_port), Handler)
    plain.daemon_threads = True
    threading.Thread(target=tls.serve_forever, daemon=True).start()
    print("cloud stand-in: TLS on %d, HTTP and proxy on %d" % (args.tls_port, args.http_port), flush=True)
    plain.serve_forever()


if __name__ == "__main__":
    main()
