#!/usr/bin/env python3
# Stand-in for an Android device (not a device): speaks adb's transport protocol on 127.0.0.1, so the
# real adb reaches this machine, whose sh, /proc and tools play the device. adbd.py STATE_DIR [PORT]
import os, queue, re, signal, socket, struct, subprocess, sys, threading

STATE, PORT = sys.argv[1], int(sys.argv[2]) if len(sys.argv) > 2 else 5555
BIN, ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "bin"), os.path.join(STATE, "root")
CNXN, OPEN, OKAY, WRTE, CLSE = (struct.unpack("<I", c)[0] for c in (b"CNXN", b"OPEN", b"OKAY", b"WRTE", b"CLSE"))


class Stream:
    def __init__(self, send, local, remote):
        self.send, self.local, self.remote, self.proc = send, local, remote, None
        self.inbox, self.data, self.ready = queue.Queue(), b"", threading.Semaphore(1)

    def write(self, data):  # each WRTE waits for the host's OKAY of the one before
        for i in range(0, len(data), 65536):
            self.ready.acquire()
            self.send(WRTE, self.local, self.remote, data[i:i + 65536])

    def read(self, n):  # a closed stream ends its reader with a TypeError
        while len(self.data) < n:
            self.data += self.inbox.get()
        out, self.data = self.data[:n], self.data[n:]
        return out

    def packet(self, kind, data=b""):  # sync: id, length, data
        self.write(kind + struct.pack("<I", len(data)) + data)

    def close(self):
        self.inbox.put(None)
        self.ready.release()
        if self.proc and self.proc.poll() is None:
            os.killpg(self.proc.pid, signal.SIGKILL)


def sh(cmd, **pipes):
    env = dict(os.environ, PATH=BIN + ":" + os.environ["PATH"], DEVICE_STATE=STATE, DEVICE_ROOT=str(int(os.path.exists(ROOT))))
    return subprocess.Popen(["sh", "-c", cmd], cwd="/", env=env, stdin=subprocess.DEVNULL, start_new_session=True, **pipes)


def shell(s, cmd):  # shell v2 packets: id (1 stdout, 2 stderr, 3 exit code), length, data
    p = s.proc = sh(cmd, stdout=subprocess.PIPE, stderr=subprocess.PIPE)

    def pump(f, kind):
        for chunk in iter(lambda: os.read(f.fileno(), 65536), b""):
            s.write(struct.pack("<BI", kind, len(chunk)) + chunk)
    err = threading.Thread(target=pump, args=(p.stderr, 2))
    err.start()
    pump(p.stdout, 1)
    err.join()
    s.write(struct.pack("<BIB", 3, 1, p.wait() & 255))


def sync(s):
    def request():
        kind, n = struct.unpack("<4sI", s.read(8))
        return kind, s.read(n) if kind in (b"STAT", b"SEND", b"RECV", b"DATA") else b""
    kind, path = request()
    while kind != b"QUIT":
        try:
            if kind == b"STAT":
                st = os.stat(path) if os.path.exists(path) else os.stat_result((0,) * 10)
                s.write(b"STAT" + struct.pack("<3I", st.st_mode, st.st_size & 0xffffffff, int(st.st_mtime)))
            elif kind == b"SEND":
                path, _, mode = path.rpartition(b",")
                parts, (kind, data) = [], request()
                while kind == b"DATA":
                    parts, (kind, data) = parts + [data], request()
                os.makedirs(os.path.dirname(path), exist_ok=True)
                open(path, "wb").write(b"".join(parts))
                os.chmod(path, int(mode) & 0o7777)
                s.packet(b"OKAY")
            elif kind == b"RECV":
                data = open(path, "rb").read()
                for i in range(0, len(data), 65536):
                    s.packet(b"DATA", data[i:i + 65536])
                s.packet(b"DONE")
        except OSError as e:
            s.packet(b"FAIL", str(e).encode())
        kind, path = request()


def service(s, name):
    kind, _, cmd = name.partition(":")
    root = os.path.exists(ROOT)
    if kind.startswith("shell"):
        shell(s, cmd)
    elif kind == "sync":
        sync(s)
    elif kind == "remount":
        s.write(b"remount succeeded\n" if root else b"remount failed\n")
    elif kind in ("root", "unroot", "reboot"):  # no "restarting" in the answer: adb waits for no restart
        open(ROOT, "w").close() if kind == "root" else root and os.remove(ROOT)
        if kind == "reboot":
            sh("for p in $(pm list packages); do am force-stop ${p#package:}; done").wait()
        else:
            s.write(b"adbd is now running as %s\n" % kind.replace("un", "non-").encode())
    s.send(CLSE, s.local, s.remote)


def serve(sock):
    lock, streams, reader = threading.Lock(), {}, sock.makefile("rb")

    def send(cmd, arg0, arg1, data=b""):
        with lock:
            sock.sendall(struct.pack("<6I", cmd, arg0, arg1, len(data), sum(data), cmd ^ 0xffffffff) + data)
    try:
        while True:
            cmd, arg0, arg1, n = struct.unpack("<6I", reader.read(24))[:4]
            data, s = reader.read(n), streams.get(arg1)
            if cmd == CNXN:
                props = re.findall(r"(?m)^ro\.product\.(?:name|model|device)=.*", open(os.path.join(STATE, "props")).read())
                send(CNXN, 0x01000001, 262144, ("device::%s;features=shell_v2" % ";".join(props)).encode())
            elif cmd == OPEN:
                s = streams[len(streams) + 1] = Stream(send, len(streams) + 1, arg0)
                send(OKAY, s.local, arg0)
                threading.Thread(target=service, args=(s, data.rstrip(b"\0").decode()), daemon=True).start()
            elif s and cmd == OKAY:
                s.ready.release()
            elif s and cmd == WRTE:
                s.inbox.put(data)
                send(OKAY, arg1, arg0)
            elif s and cmd == CLSE:
                s.close()
    except (struct.error, OSError):
        for s in streams.values():
            s.close()


server = socket.create_server(("127.0.0.1", PORT))
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
