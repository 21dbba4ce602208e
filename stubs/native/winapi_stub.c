/*
 * Stand-in for two Windows host calls that Mono cannot serve: kernel32's GetSystemWow64Directory
 * and wininet's InternetGetConnectedState (used by AlbeLix WindowsVersionInfo and InternetTools).
 * AlbeLix.dll.config maps kernel32.dll and wininet.dll to this library under Mono.
 */
#include <string.h>
#include <stdio.h>

#define INTERNET_CONNECTION_LAN 0x2
#define INTERNET_CONNECTION_OFFLINE 0x20
#define INTERNET_CONNECTION_CONFIGURED 0x40

/* A 64-bit system has a WOW64 folder: its path length is returned, 0 on a 32-bit system. */
unsigned int GetSystemWow64Directory(char *buffer, unsigned int size)
{
    const char *wow64 = "C:\\Windows\\SysWOW64";
    unsigned int length = (unsigned int)strlen(wow64);
    if (sizeof(void *) < 8)
        return 0;
    if (buffer == NULL || size <= length)
        return length + 1;
    memcpy(buffer, wow64, length + 1);
    return length;
}

/* Connected (LAN, configured) when the machine has a default route, else offline. */
int InternetGetConnectedState(int *flags, int reserved)
{
    char line[256];
    int connected = 0;
    FILE *routes = fopen("/proc/net/route", "r");
    (void)reserved;
    if (routes != NULL)
    {
        while (fgets(line, sizeof(line), routes) != NULL)
        {
            char iface[64];
            unsigned long destination;
            if (sscanf(line, "%63s %lx", iface, &destination) == 2 && destination == 0 && strcmp(iface, "lo") != 0)
                connected = 1;
        }
        fclose(routes);
    }
    *flags = connected ? (INTERNET_CONNECTION_LAN | INTERNET_CONNECTION_CONFIGURED) : INTERNET_CONNECTION_OFFLINE;
    return connected;
}
