#!/usr/bin/env python3
"""Stand-in for the chat app, which can't run here: it serves the rich presence library's local
protocol on the Unix socket $XDG_RUNTIME_DIR/discord-ipc-0 and prints each command's JSON on a
line of its own. A frame is a little-endian int32 opcode, a little-endian int32 length, then that
many bytes of UTF-8 JSON: opcode 0 opens (answered by a READY dispatch), 1 carries a command
(answered with its cmd and nonce), 2 closes, 3 is a ping (answered by a pong, 4)."""
import json
import os
import socket
import struct
import threading


def read(conn, size):
    data = b""
    while len(data) < size:
        chunk = conn.recv(size - len(data))
        if not chunk:
            raise ConnectionError("closed")
        data += chunk
    return data


def send(conn, opcode, payload):
    body = json.dumps(payload).encode()
    conn.sendall(struct.pack("<ii", opcode, len(body)) + body)


def serve(conn):
    with conn:
        try:
            while True:
                opcode, length = struct.unpack("<ii", read(conn, 8))
                message = json.loads(read(conn, length))
                if opcode == 0:
                    user = {"id": "1", "username": "player", "discriminator": "0", "avatar": None}
                    send(conn, 1, {"cmd": "DISPATCH", "evt": "READY", "data": {"v": 1, "user": user}})
                elif opcode == 1:
                    print(json.dumps(message), flush=True)
                    activity = message.get("args", {}).get("activity")
                    send(conn, 1, {"cmd": message.get("cmd"), "nonce": message.get("nonce"), "evt": None, "data": activity})
                elif opcode == 3:
                    send(conn, 4, message)
                else:
                    return
        except (ConnectionError, OSError):
            pass


def main():
    path = os.path.join(os.environ.get("XDG_RUNTIME_DIR", "/temp"), "discord-ipc-0")
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen()
    print(f"listening on {path}", flush=True)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn,), daemon=True).start()


if __name__ == "__main__":
    main()
