#!/usr/bin/env python3
"""Stand-in for a camera on the network, for ConfigureICVRs (the Discovery Tool).

Written from the tool's own packet code (DiscoverCyvitix in Program.cs, DiscoverPsia.cs). It runs
in the camera's network namespace (see ConfigureICVRs/netns.sh) and
 - answers a discovery packet (signature 9476, version 1, sent to 224.6.7.8:6895) with the same
   kind of packet, sent to the asker's port 6895: service, interface name, URL with its IP, MAC;
 - answers a multicast DNS query for "_psia._tcp.local" with PTR, TXT "mac=..." and A records;
 - takes the add-IP packet (signature 5894: MAC, IP, mask) meant for its MAC by adding that
   address to its interface.
Its IP and MAC are those of its interface; --mac makes it answer with another MAC (a second
device at the same IP, to show a conflict)."""
import argparse, random, select, socket, struct, subprocess, time

DISCOVERY_GROUP, DISCOVERY_PORT = "224.6.7.8", 6895
MDNS_GROUP, MDNS_PORT, PSIA_SERVICE = "224.0.0.251", 5353, "_psia._tcp.local"


def utf(text):
    data = text.encode()
    return struct.pack(">H", len(data)) + data


def read_utf(packet, ptr):
    (length,) = struct.unpack_from(">H", packet, ptr)
    return packet[ptr + 2:ptr + 2 + length].decode(), ptr + 2 + length


def dns_name(name):
    return b"".join(bytes([len(l)]) + l.encode() for l in name.split(".")) + b"\0"


def dns_record(name, rtype, rdata):
    return dns_name(name) + struct.pack(">HHIH", rtype, 1, 120, len(rdata)) + rdata


def listener(group, port, ip):
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind(("", port))
    s.setsockopt(socket.IPPROTO_IP, socket.IP_ADD_MEMBERSHIP, socket.inet_aton(group) + socket.inet_aton(ip))
    s.setsockopt(socket.IPPROTO_IP, socket.IP_MULTICAST_IF, socket.inet_aton(ip))
    return s


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--mac", help="MAC to answer with (default: the interface's)")
    args = parser.parse_args()
    line = subprocess.check_output(["ip", "-4", "-o", "addr", "show", "scope", "global"], text=True).split("\n")[0].split()
    iface, ip = line[1], line[3].split("/")[0]
    mac = (args.mac or open("/sys/class/net/%s/address" % iface).read()).strip().replace(":", "").replace("-", "").upper()
    disc, mdns = listener(DISCOVERY_GROUP, DISCOVERY_PORT, ip), listener(MDNS_GROUP, MDNS_PORT, ip)
    print("camera stand-in on %s: IP %s, MAC %s" % (iface, ip, mac), flush=True)
    while True:
        for s in select.select([disc, mdns], [], [])[0]:
            packet, (sender, _) = s.recvfrom(2048)
            if s is mdns:
                if len(packet) > 12 and not packet[2] & 0x80 and dns_name(PSIA_SERVICE) in packet:
                    instance = "camera-%s.%s" % (mac[-6:], PSIA_SERVICE)
                    host = "camera-%s.local" % mac[-6:]
                    answer = struct.pack(">6H", 0, 0x8400, 0, 3, 0, 0)
                    answer += dns_record(PSIA_SERVICE, 12, dns_name(instance))
                    answer += dns_record(instance, 16, bytes([4 + len(mac)]) + b"mac=" + mac.encode())
                    answer += dns_record(host, 1, socket.inet_aton(ip))
                    mdns.sendto(answer, (MDNS_GROUP, MDNS_PORT))
                    print("answered PSIA query from", sender, flush=True)
                continue
            if len(packet) < 8:
                continue
            signature, version = struct.unpack_from(">ii", packet)
            if signature == 9476 and version == 1:
                reply = struct.pack(">ii", 9476, 1) + utf("TELVITEC") + utf("stand-in.CameraApi")
                reply += utf("http://%s/" % ip) + utf(mac) + utf("") + utf("")
                time.sleep(random.uniform(0.2, 0.5))  # answers spread out, as from many devices
                disc.sendto(reply, (sender, DISCOVERY_PORT))
                print("answered discovery from", sender, flush=True)
            elif signature == 5894 and version == 1:
                target, ptr = read_utf(packet, 8)
                new_ip, ptr = read_utf(packet, ptr)
                mask, ptr = read_utf(packet, ptr)
                if target.upper() == mac:
                    prefix = sum(bin(int(b)).count("1") for b in mask.split("."))
                    done = subprocess.call(["ip", "addr", "add", "%s/%d" % (new_ip, prefix), "dev", iface], stderr=subprocess.DEVNULL)
                    print("add IP %s/%d: %s" % (new_ip, prefix, "ok" if done == 0 else "failed"), flush=True)


if __name__ == "__main__":
    main()
