#!/usr/bin/env python3
"""Stand-in for the TSC2013EVM board on its USB serial port.

python3 stubs/tsc2013evm.py COM3 makes a pseudo-terminal, links it as ./COM3 and, for each line read
on standard input, sends the board's frames:
  calibrate              calibration frames ('c', count LSB, count MSB), the count running 0 to 255
  x1 y1 [x2 y2 [x3 y3]]  one finger-position frame ('f', four x,y pairs, 16-bit little-endian,
                         0xFFFF for an absent finger)
Each frame is 0xDB, the payload with 0xDC before every byte that is 0xDB, 0xDC or 0xDE, then 0xDE.
At the end of its input it removes the link and exits.
"""
import os
import pty
import sys
import time
import tty

FRAME_HEAD_BYTE, FRAME_CTRL_BYTE, FRAME_TAIL_BYTE = 0xDB, 0xDC, 0xDE
NO_FINGER = 0xFFFF
FINGERS = 4
CALIBRATION_FRAMES = 256
CALIBRATION_FRAME_PERIOD = 0.005  # seconds


def frame(payload):
    out = bytearray([FRAME_HEAD_BYTE])
    for byte in payload:
        if byte in (FRAME_HEAD_BYTE, FRAME_CTRL_BYTE, FRAME_TAIL_BYTE):
            out.append(FRAME_CTRL_BYTE)
        out.append(byte)
    out.append(FRAME_TAIL_BYTE)
    return bytes(out)


def words16(values):
    return b"".join(value.to_bytes(2, "little") for value in values)


def main(port):
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(port):
        os.remove(port)
    os.symlink(os.ttyname(slave), port)
    print("EVM on " + port, flush=True)
    try:
        for line in sys.stdin:
            words = line.split()
            if words == ["calibrate"]:
                for count in range(CALIBRATION_FRAMES):
                    os.write(master, frame(b"c" + words16([count])))
                    time.sleep(CALIBRATION_FRAME_PERIOD)
            elif words:
                try:
                    values = [int(word) for word in words]
                except ValueError:
                    values = []
                if not values or len(values) % 2 or len(values) > 6 or not all(0 <= v <= 0xFFFF for v in values):
                    print("type: calibrate, or x1 y1 [x2 y2 [x3 y3]] (0 to 65535)", file=sys.stderr, flush=True)
                    continue
                os.write(master, frame(b"f" + words16(values + [NO_FINGER] * (2 * FINGERS - len(values)))))
    finally:
        os.remove(port)


if __name__ == "__main__":
    main(sys.argv[1])
