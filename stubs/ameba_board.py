#!/usr/bin/env python3
"""Stand-in for Ameba boards in their download mode: the board's side of src/xmodem.cs.

python3 stubs/ameba_board.py COM3 COM4 makes one pseudo-terminal per name, with a link of that name
in the working directory pointing at its slave side, and serves each until it is killed; the links
go at exit. Each board has a 16 MiB flash, all 0xFF at start, takes addresses as their low 24 bits
and prints one line per command it served.
"""
import atexit
import os
import pty
import select
import signal
import sys
import time
import tty

SOH, STX, EOT, ACK, NAK = 0x01, 0x02, 0x04, 0x06, 0x15
BAUDSET, BAUDCHK, XMERASE, XMREADV2 = 0x05, 0x07, 0x17, 0x20
READSTATUS, WRITESTATUS, CHECKSUM, TXREG, RXREG = 0x21, 0x26, 0x27, 0x29, 0x31
FLASH_SIZE = 16 * 1024 * 1024
NAK_PERIOD = 0.1
# Command byte -> bytes that follow it; WRITESTATUS's len byte adds one value byte, or two.
COMMANDS = {BAUDSET: 1, BAUDCHK: 0, XMERASE: 5, XMREADV2: 5, READSTATUS: 2, WRITESTATUS: 2,
            CHECKSUM: 6, TXREG: 8, RXREG: 4, EOT: 0}


class Board:
    def __init__(self, name):
        self.name = name
        self.master, self.slave = pty.openpty()
        tty.setraw(self.slave)
        os.set_blocking(self.master, False)
        if os.path.lexists(name):
            os.remove(name)
        os.symlink(os.ttyname(self.slave), name)
        self.flash = bytearray(b"\xff") * FLASH_SIZE
        self.status = {0x05: 0, 0x35: 0}
        self.regs = {}
        self.buf = bytearray()
        self.transfer = None  # [start address, frames accepted, last packet number] from frame to EOT
        self.reading = None  # [frames to send, index of the one sent last] during XMREADV2
        self.nak_at = time.monotonic()  # next idle NAK; None while a command or transfer runs

    def say(self, text):
        print("%s: %s" % (self.name, text), flush=True)

    def send(self, data):
        try:
            os.write(self.master, bytes(data))
        except BlockingIOError:
            pass  # nobody reads the line and its buffer is full: the bytes are lost, as on a wire

    def reply(self, data):
        self.send(bytes(data) + bytes([NAK]))
        self.nak_at = time.monotonic() + NAK_PERIOD

    def feed(self, data):
        self.buf += data
        while self.buf:
            if self.reading is not None:
                self.answer_read(self.buf.pop(0))
                continue
            head = self.buf[0]
            if head in (SOH, STX):
                need = 3 + 4 + (128 if head == SOH else 1024) + 1
            elif head in COMMANDS:
                need = 1 + COMMANDS[head]
                if head == WRITESTATUS and len(self.buf) >= 3:
                    need += 1 if self.buf[2] == 1 else 2
            else:
                del self.buf[0]
                continue
            if len(self.buf) < need:
                self.nak_at = None
                return
            message = bytes(self.buf[:need])
            del self.buf[:need]
            if head in (SOH, STX):
                self.frame(message)
            else:
                self.command(message)

    def frame(self, f):
        size = len(f) - 8
        self.nak_at = None
        if self.transfer is None:
            self.transfer = [None, 0, None]
        t = self.transfer
        if f[1] != (~f[2] & 0xFF) or sum(f[3:7 + size]) & 0xFF != f[7 + size]:
            self.send([NAK])
            return
        if t[0] is None:
            t[0] = int.from_bytes(f[3:7], "little") & 0xFFFFFF
        if f[1] != t[2]:
            t[1] += 1
            t[2] = f[1]
            self.program(t[0] + (t[1] - 1) * size, f[7:7 + size])
        self.send([ACK])

    def program(self, address, data):
        old = self.flash[address:address + len(data)]
        n = len(old)
        new = int.from_bytes(old, "little") & int.from_bytes(data[:n], "little")
        self.flash[address:address + n] = new.to_bytes(n, "little")

    def command(self, c):
        op = c[0]
        address = int.from_bytes(c[1:4], "little")
        register = int.from_bytes(c[1:5], "little")
        if op == BAUDSET:
            self.say("baudset %d" % c[1])
            self.reply([ACK])
        elif op == BAUDCHK:
            self.say("baudchk")
            self.reply([ACK])
        elif op == XMERASE:
            sectors = int.from_bytes(c[4:6], "little")
            end = min(address + sectors * 4096, FLASH_SIZE)
            self.flash[address:end] = b"\xff" * (end - address)
            self.say("erase 0x%06x x %d" % (address, sectors))
            self.reply([ACK])
        elif op == CHECKSUM:
            length = int.from_bytes(c[4:7], "little")
            total = sum(self.flash[address:address + length]) & 0xFFFFFFFF
            self.say("checksum 0x%06x 0x%x = 0x%08x" % (address, length, total))
            self.reply(bytes([CHECKSUM]) + total.to_bytes(4, "little"))
        elif op == XMREADV2:
            blocks = int.from_bytes(c[4:6], "little")
            data = bytes(self.flash[address:address + blocks * 4])
            frames = []
            for i in range(0, len(data), 1024):
                chunk = data[i:i + 1024].ljust(1024, b"\xff")
                number = (i // 1024 + 1) & 0xFF
                frames.append(bytes([STX, number, ~number & 0xFF]) + chunk + bytes([sum(chunk) & 0xFF]))
            frames.append(bytes([EOT]))
            self.say("read 0x%06x x %d" % (address, blocks))
            self.reading = [frames, 0]
            self.nak_at = None
            self.send(frames[0])
        elif op == READSTATUS:
            self.say("readstatus 0x%02x" % c[1])
            self.reply(bytes([READSTATUS]) + bytes([self.status.get(c[1], 0)]) * c[2])
        elif op == WRITESTATUS:
            if c[1] == 0x01:
                self.status[0x05] = c[3]
                if c[2] == 2:
                    self.status[0x35] = c[4]
            elif c[1] == 0x31:
                self.status[0x35] = c[3]
            self.say("writestatus 0x%02x" % c[1])
            self.reply([ACK])
        elif op == TXREG:
            self.regs[register] = c[5:9]
            self.say("txreg 0x%08x" % register)
            self.reply([ACK])
        elif op == RXREG:
            self.say("rxreg 0x%08x" % register)
            self.reply(bytes([RXREG]) + self.regs.get(register, bytes(4)))
        elif op == EOT:
            if self.transfer is not None and self.transfer[0] is not None:
                self.say("program 0x%06x x %d frames" % (self.transfer[0], self.transfer[1]))
            self.transfer = None
            self.reply([ACK])

    def answer_read(self, ch):
        frames, index = self.reading
        if ch == ACK:
            if index == len(frames) - 1:
                self.reading = None
                self.reply([])
                return
            self.reading[1] = index = index + 1
        elif ch != NAK:
            return
        self.send(frames[index])


def main(names):
    boards = [Board(name) for name in names]
    atexit.register(lambda: [os.remove(b.name) for b in boards if os.path.lexists(b.name)])
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    while True:
        now = time.monotonic()
        due = [b.nak_at for b in boards if b.nak_at is not None]
        ready, _, _ = select.select([b.master for b in boards], [], [], max(0, min(due, default=now + 1) - now))
        for b in boards:
            if b.master in ready:
                try:
                    b.feed(os.read(b.master, 65536))
                except BlockingIOError:
                    pass
            if b.nak_at is not None and time.monotonic() >= b.nak_at:
                b.send([NAK])
                b.nak_at = time.monotonic() + NAK_PERIOD


if __name__ == "__main__":
    try:
        main(sys.argv[1:])
    except KeyboardInterrupt:
        pass
