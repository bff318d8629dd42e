/* Stand-in for SendARP of the Windows library iphlpapi.dll, which ConfigureICVRs' DeviceDiscovery
 * calls (Mono maps the DllImport here through ConfigureICVRs.exe.config). It drops the kernel's
 * cached entry for the address (when run as root), sends one UDP datagram to it so that the kernel
 * asks anew by ARP, then reads the answer from the kernel's ARP table /proc/net/arp.
 * Returns 0 with the 6-byte MAC, or ERROR_BAD_NET_NAME (67). */
#include <arpa/inet.h>
#include <net/if_arp.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

#define ERROR_BAD_NET_NAME 67
#define ATF_COM 0x02 /* entry complete */

static int lookup(const char *ip, unsigned char *mac)
{
	char line[256], addr[64], hw[64];
	unsigned type, flags;
	int found = 0;
	FILE *f = fopen("/proc/net/arp", "r");

	if (!f)
		return 0;
	while (!found && fgets(line, sizeof line, f))
		if (sscanf(line, "%63s 0x%x 0x%x %63s", addr, &type, &flags, hw) == 4 &&
		    strcmp(addr, ip) == 0 && (flags & ATF_COM))
			found = sscanf(hw, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx",
				       &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6;
	fclose(f);
	return found;
}

/* DestIP is in network byte order; SrcIP is not used. */
int SendARP(uint32_t DestIP, uint32_t SrcIP, unsigned char *pMacAddr, uint32_t *PhyAddrLen)
{
	struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(9) };
	struct arpreq req = { 0 };
	char ip[INET_ADDRSTRLEN];
	int s = socket(AF_INET, SOCK_DGRAM, 0);
	int i;

	to.sin_addr.s_addr = DestIP;
	inet_ntop(AF_INET, &to.sin_addr, ip, sizeof ip);
	memcpy(&req.arp_pa, &to, sizeof to);
	if (s >= 0) {
		ioctl(s, SIOCDARP, &req);
		sendto(s, "", 0, 0, (struct sockaddr *)&to, sizeof to);
		close(s);
	}
	for (i = 0; i < 20; i++) {
		if (*PhyAddrLen >= 6 && lookup(ip, pMacAddr)) {
			*PhyAddrLen = 6;
			return 0;
		}
		usleep(100000);
	}
	return ERROR_BAD_NET_NAME;
}
