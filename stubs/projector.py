#!/usr/bin/env python3
# Stand-in for a ZallaRo projector (the device itself is not rebuilt), listening on 127.0.0.1:
#  - port 8080: the firmware update protocol of 001_QuaneVex/src/QuaneVex.cs (frames 4B AC len cmd .. C8);
#    checks what it receives, answers OK or NG and writes the received image to a file;
#  - port 8000: the ZallaRo text commands (*key=value# / *key=?#) answered from the STATE table.
# Usage: python3 stubs/projector.py [--image PATH] [--flash-id 227E0020]
import argparse
import socketserver
import threading

# Text protocol table: key -> value (upper case). New keys only need an entry here.
STATE = {
    "pow": "OFF",
    "blank": "OFF",
    "modelname": "ZR-STANDIN",
    "highaltitude": "OFF",
    "standbynet": "OFF",
    "standbymnt": "OFF",
    # keys of the projector and WPS models in 002_mdaTool/models.json, and the identity queries
    "macaddr": "00:1A:2B:3C:4D:5E",
    "error": "NONE",  # error state: NONE, SYSTEM, LAMP, FAN or TEMP
    "sour": "HDMI1",
    "ltim": "1200",
    "lampm": "NORMAL",
    "vol": "10",
    "mute": "OFF",
    "appmod": "STD",
    "asp": "AUTO",
    "bri": "50",
    "sn": "ZP0000001",
    "os": "ANDROID",
    "fwver": "V1.0.0",
}
LOCK = threading.Lock()
ARGS = None


def answer(request):
    """One ZallaRo text request without its '#', e.g. '*pow=?' -> '*POW=OFF#'."""
    key, sep, value = request.lstrip("*").partition("=")
    key = key.strip().lower()
    value = value.strip()
    with LOCK:
        if not sep or key not in STATE:
            return "*Unsupported item#"
        if key != "pow" and STATE["pow"] == "OFF":
            return "*Block item#"
        if value != "?":
            STATE[key] = value.upper()
        return "*%s=%s#" % (key.upper(), STATE[key])


def requests(sock, end):
    """The requests up to the terminator end that a connection sends, until it closes."""
    pending = b""
    while True:
        data = sock.recv(1024)
        if not data:
            return
        pending += data
        while end in pending:
            request, pending = pending.split(end, 1)
            yield request


class TextHandler(socketserver.BaseRequestHandler):
    def handle(self):
        for request in requests(self.request, b"#"):
            request = request.decode("ascii", "replace").strip()
            if request:
                self.request.sendall(answer(request).encode("ascii"))


def frame(cmd, payload):
    """4B AC, length (command to trailer), command, payload, C8."""
    length = 2 + len(payload) + 1
    return bytes([0x4B, 0xAC, length >> 8, length & 0xFF, cmd >> 8, cmd & 0xFF]) + bytes(payload) + b"\xC8"


def result(cmd, ok):
    return frame(cmd, [0x00, 0x00 if ok else 0x01])


class FirmwareHandler(socketserver.BaseRequestHandler):
    def read(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def handle(self):
        flash_id = bytes.fromhex(ARGS.flash_id)
        image = {}
        size = checksum = bootloader = None
        while True:
            head = self.read(4)
            if head is None:
                return
            body = self.read(head[2] * 256 + head[3])
            if body is None:
                return
            message = head + body
            cmd = message[4] * 256 + message[5] if len(message) > 6 else -1
            if message[:2] != b"\x4B\xAC" or message[-1] != 0xC8:
                reply = result(max(cmd, 0), False)
            elif cmd == 0x000A:
                image, size, checksum, bootloader = {}, None, None, None
                reply = result(cmd, True)
            elif cmd == 0x00E0:
                reply = frame(cmd, flash_id)
            elif cmd == 0x00E1:
                ok = len(message) == 16 and sum(message[6:14]) & 0xFF == message[14] and message[10:14] == flash_id
                bootloader = message[6] * 256 + message[7]
                reply = result(cmd, ok and message[8] * 256 + message[9] > 0)
            elif cmd == 0x00E2:
                size = int.from_bytes(message[6:10], "big")
                checksum = int.from_bytes(message[10:14], "big")
                reply = result(cmd, len(message) == 15 and bootloader is not None)
            elif cmd == 0x00F1:
                page = message[6] * 256 + message[7]
                data = message[9:-1]
                ok = size is not None and page >= 1 and sum(data) & 0xFF == message[8]
                if ok:
                    image[page] = data
                reply = frame(cmd, [page >> 8, page & 0xFF, 0x00, 0x00 if ok else 0x01])
            elif cmd == 0x000D:
                received = b"".join(image[page] for page in sorted(image))
                ok = (size is not None and len(received) == size and sorted(image) == list(range(1, len(image) + 1))
                      and sum(received[bootloader * 1024:]) & 0xFFFFFFFF == checksum)
                if ok:
                    with open(ARGS.image, "wb") as output:
                        output.write(received)
                print("image of %d bytes %s" % (len(received), "written to " + ARGS.image if ok else "rejected"), flush=True)
                reply = frame(cmd, [0x00 if ok else 0x01])
            else:
                reply = result(max(cmd, 0), False)
            self.request.sendall(reply)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global ARGS
    parser = argparse.ArgumentParser(description="ZallaRo projector stand-in on 127.0.0.1")
    parser.add_argument("--image", default="/tmp/projector-image.bin", help="where the received firmware image is written")
    parser.add_argument("--flash-id", default="227E0020", help="flash info bytes sent for 0x00E0 (DevID then MfgID, hex)")
    ARGS = parser.parse_args()
    firmware = Server(("127.0.0.1", 8080), FirmwareHandler)
    text = Server(("127.0.0.1", 8000), TextHandler)
    threading.Thread(target=firmware.serve_forever, daemon=True).start()
    print("projector stand-in on 127.0.0.1:8080 and :8000", flush=True)
    text.serve_forever()


if __name__ == "__main__":
    main()
