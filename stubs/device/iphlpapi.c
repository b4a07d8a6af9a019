/*
 * Stand-in for iphlpapi.dll, the IP helper of Windows Mobile, for the WLAN adapter: its address,
 * and its DHCP client. Renewing takes the address that the DHCP server of the network WZC
 * connected to hands out (the air file's last column, see wzc.c); without one (not connected, or
 * "none") the adapter configures itself a 169.254.x.y address. Structures are the 32-bit device
 * layouts.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "device.h"

#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA         232

/* IP_ADAPTER_INFO (640 bytes) with its first IP_ADDR_STRING; IP_ADAPTER_INDEX_MAP. */
#define INFO_SIZE             640
#define INFO_COMBOINDEX       4
#define INFO_NAME             8
#define INFO_DESCRIPTION      268
#define INFO_INDEX            412
#define INFO_TYPE             416
#define INFO_DHCPENABLED      420
#define INFO_CURRENTADDRESS   424
#define INFO_ADDRESSLIST      428
#define ADDR_STRING_ADDRESS   4
#define ADDR_STRING_MASK      20
#define MAP_NAME              4
#define IF_TYPE_IEEE80211     71

/* The interface index of the WLAN adapter. */
#define WLAN_INDEX            2

/* In wzc.c: 1 and the address of the DHCP server of the network WZC connected to. */
int dev_dhcp_offer(uint32_t *address);

static pthread_mutex_t addressLock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t adapterAddress;

uint32_t dev_adapter_address(void)
{
    uint32_t address;
    pthread_mutex_lock(&addressLock);
    address = adapterAddress;
    pthread_mutex_unlock(&addressLock);
    return address;
}

void dev_set_adapter_address(uint32_t address)
{
    pthread_mutex_lock(&addressLock);
    adapterAddress = address;
    pthread_mutex_unlock(&addressLock);
}

static void put32(uint8_t *p, uint32_t v) { memcpy(p, &v, 4); }

static void dotted(uint32_t address, char *out)
{
    snprintf(out, 16, "%u.%u.%u.%u", address >> 24, (address >> 16) & 255, (address >> 8) & 255, address & 255);
}

/* The index map must name the powered WLAN adapter. */
static int is_adapter(const uint8_t *map)
{
    uint32_t index;
    WCHAR *name;
    int result;
    if (!map || !dev_adapter_powered())
        return 0;
    memcpy(&index, map, 4);
    name = dev_utf8_to_wide(dev_adapter_name());
    result = index == WLAN_INDEX && dev_wcsicmp((const WCHAR *)(map + MAP_NAME), name) == 0;
    dev_free(name);
    return result;
}

uint32_t GetAdaptersInfo(uint8_t *info, uint32_t *size)
{
    uint32_t address = dev_adapter_address();
    if (!size)
        return ERROR_INVALID_PARAMETER;
    if (!dev_adapter_powered())
        return ERROR_NO_DATA;
    if (!info || *size < INFO_SIZE)
    {
        *size = INFO_SIZE;
        return ERROR_BUFFER_OVERFLOW;
    }
    memset(info, 0, INFO_SIZE);
    put32(info + INFO_COMBOINDEX, WLAN_INDEX);
    snprintf((char *)info + INFO_NAME, 260, "%s", dev_adapter_name());
    snprintf((char *)info + INFO_DESCRIPTION, 132, "%s", "Wireless LAN adapter");
    put32(info + INFO_INDEX, WLAN_INDEX);
    put32(info + INFO_TYPE, IF_TYPE_IEEE80211);
    put32(info + INFO_DHCPENABLED, 1);
    put32(info + INFO_CURRENTADDRESS, (uint32_t)(uintptr_t)(info + INFO_ADDRESSLIST));
    dotted(address, (char *)info + INFO_ADDRESSLIST + ADDR_STRING_ADDRESS);
    dotted(address == 0 ? 0 : (address >> 16) == 0xA9FE ? 0xFFFF0000 : 0xFFFFFF00,
           (char *)info + INFO_ADDRESSLIST + ADDR_STRING_MASK);
    return ERROR_SUCCESS;
}

uint32_t IpReleaseAddress(const uint8_t *map)
{
    if (!is_adapter(map))
        return ERROR_INVALID_PARAMETER;
    dev_set_adapter_address(0);
    return ERROR_SUCCESS;
}

uint32_t IpRenewAddress(const uint8_t *map)
{
    static unsigned seed;
    uint32_t address;
    if (!is_adapter(map))
        return ERROR_INVALID_PARAMETER;
    if (!dev_dhcp_offer(&address) || address == 0)
    {
        if (!seed)
            seed = (unsigned)time(NULL) ^ (unsigned)getpid();
        address = 0xA9FE0000 | (uint32_t)(1 + rand_r(&seed) % 254) << 8 | (uint32_t)(1 + rand_r(&seed) % 254);
    }
    dev_set_adapter_address(address);
    return ERROR_SUCCESS;
}

/* There is no ARP cache here: flushing it only needs the adapter to be there. */
uint32_t FlushIpNetTable(uint32_t index)
{
    return index == WLAN_INDEX && dev_adapter_powered() ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}
