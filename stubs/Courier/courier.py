#!/usr/bin/env python3
# Stand-in for the courier tracking HTTP API (an outside server, not rebuilt): answers GET <path>?mobile=&number=&type=
# with the traces of the parcels in parcels.json beside it, in the tracking service's JSON. It asks for the header
# "Authorization: APPCODE <code>" (the code given with --appcode), and, for a parcel that lists a phone, the last four
# digits of it as mobile.
import argparse
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))


def answer(query, parcels):
    number = query.get("number", [""])[0]
    mobile = query.get("mobile", [""])[0]
    courier = query.get("type", [""])[0]
    parcel = parcels.get(number)
    if parcel is None or (courier and courier != parcel["cpCode"]):
        return {"success": False, "code": "205", "msg": "no such parcel"}
    if parcel.get("phone") and parcel["phone"][-4:] != mobile:
        return {"success": False, "code": "206", "msg": "the phone's last four digits do not match"}
    info = {key: value for key, value in parcel.items() if key != "phone"}
    info["mailNo"] = number
    return {"success": True, "code": "OK", "msg": "", "data": {"info": [info]}}


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=18089)
    parser.add_argument("--path", default="/express/query")
    parser.add_argument("--appcode", default="standin-appcode")
    parser.add_argument("--parcels", default=os.path.join(HERE, "parcels.json"))
    args = parser.parse_args()

    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            url = urlparse(self.path)
            if url.path != args.path:
                self.send_error(404)
                return
            if self.headers.get("Authorization") != "APPCODE " + args.appcode:
                self.send_error(401)
                return
            with open(args.parcels, encoding="utf-8") as file:
                parcels = json.load(file)
            body = json.dumps(answer(parse_qs(url.query), parcels), ensure_ascii=False).encode("utf-8")
            self.send_response(200)
            self.send_header("Content-Type", "application/json; charset=utf-8")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def log_message(self, format, *values):
            pass

    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
