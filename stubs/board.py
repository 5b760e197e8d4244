#!/usr/bin/env python3
# Stand-in for the EVM board, which these machines lack: it plays the board's side of the serial
# protocol on a pseudo-terminal and answers every request from its own state. Lines typed on its
# standard input change that state, as a person wiring the board would; see the README.
import os, pty, select, struct, sys, time, tty

USAGE = "firmware A.B.C.D | poke ADDR BYTE... | uart BYTE... | power 3v3|5v0 good|fault | adc N VOLTS | fec N HZ | int N"
NAMES = {1: "FirmwareVersion_Read", 2: "MSP430_WordRead", 3: "MSP430_ByteRead", 4: "UART_Packet_CharactersRead",
         5: "Power_ReadStatus", 6: "ADC_ConvertAndRead", 7: "FEC_Packet_CoundAndRead"}
REFERENCE_VOLTS = [3.3, 1.5, 2.5, 3.0]  # AVCC_3V3, Internal_1V5, Internal_2V5, External_VREF taken as 3.0 V

firmware = [1, 0, 0, 0]
memory = bytearray(65536)
uart = bytearray()
power = {"3v3": 1, "5v0": 1}
adc_volts = [0.0] * 4
fec = [[0.0, 0.0, time.time(), 0] for n in range(4)]  # count, Hz, when counted, count at the last read

master, slave = pty.openpty()
tty.setraw(slave)  # kept open so that the program can close and open the port again


def send(command, payload):
    os.write(master, bytes([command, len(payload)]) + bytes(payload))


def count(n):
    counter = fec[n]
    now = time.time()
    counter[0] += counter[1] * (now - counter[2])
    counter[2] = now


def answer(command, payload):
    print("request", NAMES.get(command, command), payload.hex(" "), flush=True)
    if command in (2, 3):
        address = struct.unpack("<H", payload)[0]
        reply = memory[address:address + 1] + (memory[(address + 1) & 0xFFFF:][:1] if command == 2 else b"")
    elif command == 4:
        reply = uart[:255]
        del uart[:255]
    elif command == 6:
        reference = REFERENCE_VOLTS[payload[0]]
        reply = struct.pack("<B4H", payload[0], *[min(4095, round(volts / reference * 4095)) for volts in adc_volts])
    elif command == 7:
        reply = b""
        for n, counter in enumerate(fec):
            count(n)
            grew = int(counter[0]) > counter[3]
            counter[3] = int(counter[0])
            reply += struct.pack("<IfB", counter[3] & 0xFFFFFFFF, counter[1], grew)
    else:
        reply = {1: bytes(firmware), 5: bytes([power["3v3"], power["5v0"]])}.get(command)
    if reply is not None:
        send(command, reply)


def change(words):
    what, values = words[0], words[1:]
    if what == "firmware":
        firmware[:] = struct.unpack("4B", bytes(int(part) for part in values[0].split(".")))
    elif what == "poke":
        for i, value in enumerate(values[1:]):
            memory[(int(values[0], 16) + i) & 0xFFFF] = int(value, 16)
    elif what == "uart":
        uart.extend(int(value, 16) for value in values)
    elif what == "power":
        power[values[0]] = {"good": 1, "fault": 0}[values[1]]
    elif what == "adc":
        adc_volts[int(values[0])] = float(values[1])
    elif what == "fec":
        count(int(values[0]))
        fec[int(values[0])][1] = float(values[1])
    elif what == "int":
        send(8, [int(values[0])])
    else:
        raise ValueError


print("board on", os.ttyname(slave), "- type its path into the port box; commands:", USAGE, flush=True)
inputs, frames = [master, sys.stdin], b""
while True:
    for ready in select.select(inputs, [], [])[0]:
        if ready is sys.stdin:
            line = sys.stdin.readline()
            if not line:
                inputs.remove(sys.stdin)
            elif line.split():
                try:
                    change(line.split())
                except (ValueError, IndexError, KeyError, struct.error):
                    print("commands:", USAGE, flush=True)
        else:
            frames += os.read(master, 4096)
            while len(frames) >= 2 and len(frames) >= 2 + frames[1]:
                answer(frames[0], frames[2:2 + frames[1]])
                frames = frames[2 + frames[1]:]
