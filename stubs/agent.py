#!/usr/bin/env python3
"""Stands in for the client agent on a smart device (Android monitor or projector).

mdaTool's ClientCommunicater.TranslateMsgToClient connects to TCP 5566, writes one JSON message
{"local_id", "topic", "message"} (JsonFactory.MsgToClient) and waits for "OK" or "FAILED".
This stand-in listens on 127.0.0.1 only, logs each message and answers "OK" (a message that is
not such a JSON object gets "FAILED").

    python3 stubs/agent.py [port]
"""
import json
import socketserver
import sys

from projector import Server

PORT = 5566


class AgentHandler(socketserver.BaseRequestHandler):
    def handle(self):
        self.request.settimeout(5)
        data = b""
        msg = None
        try:
            while msg is None:
                chunk = self.request.recv(4096)
                if not chunk:
                    break
                data += chunk
                try:
                    msg = json.loads(data.decode("utf-8", "replace"))
                except ValueError:
                    continue
        except OSError:
            pass
        ok = isinstance(msg, dict) and "topic" in msg and "message" in msg
        if ok:
            print("agent: from %s topic=%s message=%s" % (msg.get("local_id"), msg["topic"],
                                                         json.dumps(msg["message"])), flush=True)
        else:
            print("agent: unreadable message %r" % data[:200], flush=True)
        self.request.sendall(b"OK" if ok else b"FAILED")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else PORT
    with Server(("127.0.0.1", port), AgentHandler) as server:
        print("agent stand-in on 127.0.0.1:%d" % port, flush=True)
        server.serve_forever()
