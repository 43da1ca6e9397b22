#!/usr/bin/env python3
"""A stand-in for the cloud storage service, for the tests and the example; not the real service.

It serves what the program's callers send: the service portal and the service gateway
(sign-in), the web relay (resumable upload, download), the info relay (file lookup) and the
file relay (multipart upload), on a TLS port and through an HTTP proxy on a plain port that
answers CONNECT for any host and nothing else. What is uploaded is kept in
the state folder. Its accounts are in accounts.json beside it; the program's SID and ProgKey are
read from src/CloudConnect/Properties/Resources.resx. At start it makes a self-signed certificate in the
state folder and has Mono trust it with `cert-sync --user`.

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
RESX = os.path.join(HERE, "..", "..", "src", "CloudConnect", "Properties", "Resources.resx")


def program_keys():
    values = {d.get("name"): d.findtext("value") for d in ET.parse(RESX).getroot().iter("data")}
    return {values["SID"]: values["ProgKey"]}


def des3_decrypt(key, data):
    """3DES-ECB with PKCS7 padding, as the program's Des3 class; None when it doesn't decrypt."""
    done = subprocess.run(["openssl", "enc", "-d", "-des-ede3", "-nosalt", "-K", key.hex()],
                          input=data, capture_output=True)
    return done.stdout if done.returncode == 0 else None


def xml_fields(fields):
    return "".join("<%s>%s</%s>" % (k, v, k) for k, v in fields)


def xml_reply(root, fields):
    return "<%s>%s</%s>" % (root, xml_fields(fields), root)


class Cloud:
    def __init__(self, state, tls_port):
        self.state = state
        self.tls_port = tls_port
        with open(os.path.join(HERE, "accounts.json")) as f:
            self.accounts = json.load(f)
        self.programs = program_keys()
        self.tokens = {}
        self.lock = threading.Lock()
        self.files = {}         # id: user, folder, name, sg; the bytes are in STATE/files/ID
        self.transactions = {}  # id: user, folder, name, size, sg, fi, held, start; bytes in STATE/tx/ID
        for folder in ("files", "tx"):
            os.makedirs(os.path.join(state, folder), exist_ok=True)

    def path(self, kind, name):
        return os.path.join(self.state, kind, name)

    def find(self, user, folder, name):
        return next((i for i, f in self.files.items() if (f["user"], f["folder"], f["name"]) == (user, folder, name)), None)

    def store(self, user, folder, name, source, fid=None):
        """Keeps the file at source as file fid, or as a new file; returns its id."""
        fid = fid or secrets.token_hex(8)
        with open(source, "rb") as f:
            sg = hashlib.sha512(f.read()).hexdigest()
        os.replace(source, self.path("files", fid))
        self.files[fid] = {"user": user, "folder": folder, "name": name, "sg": sg}
        return fid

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
        # An earlier token of the same user is handed back; any other sign-in gets a new one.
        earlier = req.findtext("token")
        token = earlier if earlier and self.tokens.get(earlier) == user else secrets.token_hex(16)
        self.tokens[token] = user
        package = account["package"]
        share = package["Create_Public_Share"]
        here = "localhost:%d" % self.tls_port
        return xml_reply("aaa", [
            ("status", 0), ("token", token), ("inforelay", here),
            ("filerelay", here), ("webrelay", here),
            ("package", xml_fields((k, package[k]) for k in ("display", "maxbackuppc", "expire", "sharegroup"))
             + '<featurelist><feature name="Create_Public_Share" enable="%d"><property value="%d"/></feature></featurelist>' % (share, share))])

    # Web relay: GET /webrelay/initbinaryupload/
    def init_upload(self, q):
        user = self.tokens.get(q.get("tk"))
        if user is None:
            return xml_reply("initbinaryupload", [("status", 2)])
        with self.lock:
            tx = self.transactions.get(q.get("tx"))
            if tx is not None and tx["user"] == user:
                tx["start"] = tx["held"]
                return xml_reply("initbinaryupload", [("status", 0), ("transid", q["tx"]), ("offset", tx["held"])])
            name, folder, fi = base64.b64decode(q.get("na", "")).decode("utf-8"), q.get("pa", ""), q.get("fi")
            existing = self.find(user, folder, name)
            if existing is not None and self.files[existing]["sg"] == q.get("sg"):
                return xml_reply("initbinaryupload", [("status", 0), ("fileid", existing)])
            if existing is not None and not fi:
                return xml_reply("initbinaryupload", [("status", 214)])
            tid = secrets.token_hex(8)
            self.transactions[tid] = {"user": user, "folder": folder, "name": name, "size": int(q.get("fs", -1)),
                                      "sg": q.get("sg"), "fi": fi, "held": 0, "start": 0}
            open(self.path("tx", tid), "wb").close()
            fields = [("status", 0), ("transid", tid), ("offset", 0)]
            if fi in self.files:
                fields.append(("latestchecksum", self.files[fi]["sg"]))
            return xml_reply("initbinaryupload", fields)

    # Web relay: POST /webrelay/resumebinaryupload/; None when the body was cut off
    def resume_upload(self, q, body, length):
        tid = q.get("tx")
        tx = self.transactions.get(tid)
        if tx is None or tx["user"] != self.tokens.get(q.get("tk")):
            body.read(length)
            return xml_reply("resumebinaryupload", [("status", 2)])
        position = tx["start"]
        with open(self.path("tx", tid), "r+b") as f:
            while length > 0:
                chunk = body.read1(min(length, 65536))
                if not chunk:
                    return None
                f.seek(position)
                f.write(chunk)
                f.flush()
                position += len(chunk)
                length -= len(chunk)
                with self.lock:
                    tx["held"] = max(tx["held"], position)
        return xml_reply("resumebinaryupload", [("status", 0)])

    # Web relay: GET /webrelay/finishbinaryupload/
    def finish_upload(self, q):
        tid = q.get("tx")
        tx = self.transactions.get(tid)
        if tx is None or tx["user"] != self.tokens.get(q.get("tk")):
            return xml_reply("finishbinaryupload", [("status", 2)])
        with self.lock:
            with open(self.path("tx", tid), "rb") as f:
                data = f.read()
            if len(data) != tx["size"] or hashlib.sha512(data).hexdigest() != tx["sg"]:
                return xml_reply("finishbinaryupload", [("status", 215)])
            if tx["fi"] and (tx["fi"] not in self.files or self.files[tx["fi"]]["sg"] != q.get("lsg")):
                return xml_reply("finishbinaryupload", [("status", 216)])
            fid = self.store(tx["user"], tx["folder"], tx["name"], self.path("tx", tid), tx["fi"])
            del self.transactions[tid]
        return xml_reply("finishbinaryupload", [("status", 0), ("fileid", fid)])

    # Web relay: GET /webrelay/directdownload/TOKEN/?fi=ID; None when unknown
    def download(self, token, fid):
        f = self.files.get(fid)
        if f is None or f["user"] != self.tokens.get(token):
            return None
        with open(self.path("files", fid), "rb") as data:
            return data.read()

    # Info relay: POST /find/propfind/
    def propfind(self, body):
        req = ET.fromstring(body)
        user = self.tokens.get(req.findtext("token"))
        if user is None:
            return xml_reply("propfind", [("status", 2)])
        fid = self.find(user, req.findtext("parent"), base64.b64decode(req.findtext("find") or "").decode("utf-8"))
        if fid is None:
            return xml_reply("propfind", [("status", 404)])
        return xml_reply("propfind", [("status", 0), ("scrip", req.findtext("scrip")), ("type", "system.file"), ("id", fid)])

    # File relay: a multipart POST
    def file_relay(self, content_type, body):
        boundary = re.search(r"boundary=([^;]+)", content_type).group(1).strip('"').encode()
        fields, files = {}, []
        for part in body.split(b"--" + boundary)[1:]:
            head, sep, content = part.partition(b"\r\n\r\n")
            head = head.decode("utf-8", "replace")
            content = content[:-2] if content.endswith(b"\r\n") else content
            filename, name = re.search(r'filename="([^"]*)"', head), re.search(r'; name="([^"]*)"', head)
            if filename:
                files.append((filename.group(1), content))
            elif sep and name:
                fields[name.group(1)] = content.decode("utf-8")
        user = self.tokens.get(fields.get("tk"))
        if user is None or not files:
            return xml_reply("upload", [("status", 2)])
        folder, (name, content) = fields.get("pa", ""), files[0]
        upload = self.path("tx", "upload-" + secrets.token_hex(8))
        with open(upload, "wb") as f:
            f.write(content)
        with self.lock:
            fid = self.store(user, folder, name, upload, self.find(user, folder, name))
        return xml_reply("upload", [("status", 0), ("fileid", fid)])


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

    def do_GET(self):
        path, query = self.route()
        if path == "/webrelay/initbinaryupload/":
            return self.reply(200, self.cloud.init_upload(query))
        if path == "/webrelay/finishbinaryupload/":
            return self.reply(200, self.cloud.finish_upload(query))
        download = re.match(r"/webrelay/directdownload/([^/]*)/$", path)
        data = self.cloud.download(download.group(1), query.get("fi")) if download else None
        if data is None:
            return self.reply(404, "")
        self.reply(200, data, "application/octet-stream")

    def do_POST(self):
        path, query = self.route()
        if path == "/member/requestservicegateway/":
            return self.reply(200, self.cloud.request_service_gateway(self.body()))
        if path == "/member/requesttoken/":
            return self.reply(200, self.cloud.request_token(self.headers, self.body()))
        if path == "/find/propfind/":
            return self.reply(200, self.cloud.propfind(self.body()))
        if path == "/webrelay/resumebinaryupload/":
            answer = self.cloud.resume_upload(query, self.rfile, int(self.headers.get("Content-Length", 0)))
            if answer is None:
                self.close_connection = True
                return
            return self.reply(200, answer)
        if self.headers.get("Content-Type", "").startswith("multipart/form-data"):
            return self.reply(200, self.cloud.file_relay(self.headers["Content-Type"], self.body()))
        self.reply(404, "")


class Proxy(Handler):
    """The plain port: a proxy alone, which answers a plain request with 405."""
    def do_GET(self):
        self.reply(405, "")

    do_POST = do_GET


class TlsServer(http.server.ThreadingHTTPServer):
    daemon_threads = True

    def finish_request(self, request, client_address):
        super().finish_request(Handler.context.wrap_socket(request, server_side=True), client_address)


def certificate(state):
    cert, key = os.path.join(state, "cert.pem"), os.path.join(state, "key.pem")
    if not os.path.exists(cert):
        # A subject of its own: cert-sync drops a new certificate whose subject an old one had.
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-keyout", key, "-out", cert, "-subj", "/CN=cloud stand-in %s" % secrets.token_hex(4),
                        "-addext", "subjectAltName=DNS:localhost,DNS:sp.cloudportal.example"],
                       check=True, capture_output=True)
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
    Handler.cloud = Cloud(args.state, args.tls_port)
    tls = TlsServer(("localhost", args.tls_port), Handler)
    plain = http.server.ThreadingHTTPServer(("localhost", args.http_port), Proxy)
    plain.daemon_threads = True
    threading.Thread(target=tls.serve_forever, daemon=True).start()
    print("cloud stand-in: TLS on %d, proxy on %d" % (args.tls_port, args.http_port), flush=True)
    plain.serve_forever()


if __name__ == "__main__":
    main()
