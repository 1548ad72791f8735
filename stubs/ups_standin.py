#!/usr/bin/env python3
"""Stand-in for the UPS itself (a device): a Modbus RTU slave on a pseudo-terminal.

Usage: ups_standin.py READINGS_FILE [NODE_ID [LINK]]
Prints the pty's path on its first line; the program opens that path as its serial port. With
LINK, a symbolic link of that name points at the pty, so a restarted stand-in keeps one path.
47 holding registers from 39990: function 3 reads them, function 16 writes them, CRC16,
replies only to NODE_ID (default 1). Readings come from READINGS_FILE, lines "register=value",
re-read at every request, so input voltage, SOC and state can be changed while it runs.
Settings written by function 16 (40003-40015) are kept and read back; each write is printed,
with "restart" for 39991 = 1 and "factory reset" for 39992 = 1, which drops the kept settings.
"""
import os
import select
import sys
import tty

START, COUNT = 39990, 47
SETTINGS = range(40003, 40016)


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def with_crc(body):
    crc = crc16(body)
    return bytes(body) + bytes([crc & 0xFF, crc >> 8])


def readings(path):
    regs = [0] * COUNT
    with open(path) as f:
        for line in f:
            line = line.split("#")[0].strip()
            if line:
                reg, value = line.split("=")
                regs[int(reg) - START] = int(value)
    return regs


def answer(request, node, path, kept, last):
    """The reply to one request, or None when it is not for this node or is not a valid frame."""
    if len(request) < 8 or request[0] != node or crc16(request[:-2]) != request[-2] | request[-1] << 8:
        return None
    func, addr, count = request[1], request[2] << 8 | request[3], request[4] << 8 | request[5]
    if addr < START or addr + count > START + COUNT:
        return None
    if func == 3:
        try:
            last[:] = readings(path)
        except (OSError, ValueError):
            pass  # a file caught half-written: keep the last good readings
        regs = [kept.get(START + i, value) for i, value in enumerate(last)]
        data = regs[addr - START:addr - START + count]
        return with_crc([node, 3, 2 * count] + [b for value in data for b in (value >> 8, value & 0xFF)])
    if func == 16 and len(request) == 9 + 2 * count:
        values = {addr + i: request[7 + 2 * i] << 8 | request[8 + 2 * i] for i in range(count)}
        kept.update((reg, value) for reg, value in values.items() if reg in SETTINGS)
        print("write", " ".join("%d=%d" % (reg, values[reg]) for reg in sorted(values) if reg in SETTINGS), flush=True)
        if values.get(39991) == 1:
            print("restart", flush=True)
        if values.get(39992) == 1:
            kept.clear()
            print("factory reset", flush=True)
        return with_crc(request[:6])
    return None


def main():
    path, node = sys.argv[1], int(sys.argv[2]) if len(sys.argv) > 2 else 1
    master, slave = os.openpty()
    tty.setraw(slave)  # no echo, no line editing: bytes pass as they are
    if len(sys.argv) > 3:
        if os.path.lexists(sys.argv[3]):
            os.remove(sys.argv[3])
        os.symlink(os.ttyname(slave), sys.argv[3])
    print(os.ttyname(slave), flush=True)
    kept, last, request = {}, [0] * COUNT, b""
    while True:
        # A frame ends with a pause on the line, as in RTU.
        if select.select([master], [], [], 0.05)[0]:
            request += os.read(master, 512)
            continue
        if request:
            reply = answer(request, node, path, kept, last)
            request = b""
            if reply:
                os.write(master, reply)


if __name__ == "__main__":
    main()
