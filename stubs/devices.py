#!/usr/bin/env python3
# Stand-ins for the devices mdaTool talks to besides ZallaRo projectors (stubs/projector.py),
# listening on 127.0.0.1 only:
#  - a ZallaRo monitor on TCP 4660: answers the "801" frames of the monitor model in
#    002_mdaTool/models.json (function codes read from that file), keeps the values set, a clock
#    (RTC Year..Minute, starting from the PC time) and the 7 on-device schedule slots;
#  - a PJLink projector on TCP 4352: "PJLINK 0" greeting, %1POWR set and query.
# Usage: python3 stubs/devices.py [--model ZM-55A]
import argparse
import datetime
import json
import os
import socketserver
import threading

from projector import Server, requests

MODELS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "002_mdaTool", "models.json")
# Info codes of the monitor protocol (read only).
INFO = {0x70: "00:11:22:33:44:55", 0x71: "00:00:00:00:00:00", 0x72: "ZM55A-0001", 0x73: "V1.0.0",
        0x74: "255.255.255.0", 0x75: "127.0.0.1", 0x76: "001"}
CLOCK = ["RTC Year", "RTC Month", "RTC Day", "RTC Hour", "RTC Minute"]
LOCK = threading.Lock()
CODES = {}       # function name -> code byte
VALUES = {}      # code byte -> value
SLOTS = {no: [no, 0, 0, 0, 0, 0, 0] for no in range(1, 8)}  # timer, day, on h/m, off h/m, source
STATE = {"offset": datetime.timedelta(), "pjlink_power": 0}


def load(model):
    with open(MODELS) as source:
        definitions = json.load(source)["models"]
    device = next(m["response"]["devices"][0] for m in definitions
                  if m["response"]["devices"][0]["model_name"] == model)
    for function in device["functions"]:
        code = int(function["operations"][0]["command"], 16)
        CODES[function["function_name"]] = code
        values = (function.get("values") or [{}])[0]
        if values.get("value_discrete"):
            VALUES[code] = int(values["value_discrete"][0]["value"])
        elif values.get("value_continue"):
            VALUES[code] = (values["value_continue"]["value_min"] + values["value_continue"]["value_max"]) // 2


def clock_fields(now):
    return [now.year % 100, now.month, now.day, now.hour, now.minute]


def set_clock(index, value):
    """Moves the clock so that one field (year as 2 digits) reads value; False if invalid."""
    fields = clock_fields(datetime.datetime.now() + STATE["offset"])
    fields[index] = value
    try:
        wanted = datetime.datetime(2000 + fields[0], fields[1], fields[2], fields[3], fields[4])
    except ValueError:
        return False
    STATE["offset"] = wanted - datetime.datetime.now().replace(second=0, microsecond=0)
    return True


def answer(request):
    """One frame without its CR: b"801" + op + code + digits -> reply frame."""
    if len(request) < 5 or request[:3] != b"801":
        return b"801n\x01\r"
    op, code, digits = request[3:4], request[4], request[5:].decode("ascii", "replace")
    refuse = b"801n" + bytes([code]) + b"\r"
    fields = [int(digits[i:i + 3]) for i in range(0, len(digits), 3)] if digits.isdigit() and len(digits) % 3 == 0 else []
    with LOCK:
        if op == b"g" and code in INFO:
            payload = INFO[code]
        elif code == CODES.get("RTC Schedule"):
            if op == b"s" and len(fields) == 7 and fields[0] & 0x0F in SLOTS:
                SLOTS[fields[0] & 0x0F] = fields
            elif not (op == b"g" and len(fields) == 1 and fields[0] in SLOTS):
                return refuse
            payload = "".join("%03d" % field for field in SLOTS[fields[0] & 0x0F])
        elif code in [CODES.get(name) for name in CLOCK]:
            index = [CODES.get(name) for name in CLOCK].index(code)
            if op == b"s" and (len(fields) != 1 or not set_clock(index, fields[0])):
                return refuse
            payload = "%03d" % clock_fields(datetime.datetime.now() + STATE["offset"])[index]
        elif code in VALUES and len(fields) == 1 and op in (b"g", b"s"):
            if op == b"s":
                VALUES[code] = fields[0]
            payload = "%03d" % VALUES[code]
        else:
            return refuse
    return b"801r" + bytes([code]) + payload.encode("ascii") + b"\r"


class MonitorHandler(socketserver.BaseRequestHandler):
    def handle(self):
        for request in requests(self.request, b"\r"):
            request = request.lstrip(b"\n")
            if request:
                self.request.sendall(answer(request))


class PJLinkHandler(socketserver.BaseRequestHandler):
    def handle(self):
        self.request.sendall(b"PJLINK 0\r")
        for request in requests(self.request, b"\r"):
            command, _, value = request.decode("ascii", "replace").strip().partition(" ")
            with LOCK:
                if command.upper() == "%1POWR" and value in ("0", "1"):
                    STATE["pjlink_power"] = int(value)
                    reply = "%1POWR=OK"
                elif command.upper() == "%1POWR" and value == "?":
                    reply = "%%1POWR=%d" % STATE["pjlink_power"]
                else:
                    reply = command[:6] + "=ERR1"
            self.request.sendall(reply.encode("ascii") + b"\r")


def main():
    parser = argparse.ArgumentParser(description="monitor and PJLink stand-ins on 127.0.0.1")
    parser.add_argument("--model", default="ZM-55A", help="monitor model of models.json whose codes are answered")
    load(parser.parse_args().model)
    pjlink = Server(("127.0.0.1", 4352), PJLinkHandler)
    monitor = Server(("127.0.0.1", 4660), MonitorHandler)
    threading.Thread(target=pjlink.serve_forever, daemon=True).start()
    print("monitor stand-in on 127.0.0.1:4660, PJLink on :4352", flush=True)
    monitor.serve_forever()


if __name__ == "__main__":
    main()
