#!/bin/bash
# Sets up (or with "down" removes) the two network namespaces that keep the Discovery Tool's
# traffic on this machine: $FV_TOOL_NS for the tool and $FV_CAM_NS for the camera stand-in
# (stubs/discovery-device/camera.py), joined by a veth pair. The camera's side gets a MAC with
# the vendor prefix that the tool checks. Needs root.
set -e
TOOL=${FV_TOOL_NS:-fv-tool} CAM=${FV_CAM_NS:-fv-cam}
NET=${FV_NET:-10.213.7}
if [ "$1" = down ]; then
    ip netns del "$TOOL" 2>/dev/null || true
    ip netns del "$CAM" 2>/dev/null || true
    exit 0
fi
ip netns list | grep -qw "$TOOL" && exit 0
ip netns add "$TOOL"
ip netns add "$CAM"
ip link add fvtool0 netns "$TOOL" type veth peer name fvcam0 netns "$CAM"
ip -n "$CAM" link set fvcam0 address 00:1f:92:00:00:02
ip -n "$TOOL" addr add "$NET.1/24" dev fvtool0
ip -n "$CAM" addr add "$NET.2/24" dev fvcam0
for ns in "$TOOL" "$CAM"; do
    dev=$([ "$ns" = "$TOOL" ] && echo fvtool0 || echo fvcam0)
    ip -n "$ns" link set lo up
    ip -n "$ns" link set "$dev" up
    ip -n "$ns" route add 224.0.0.0/4 dev "$dev"
done
