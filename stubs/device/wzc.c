/*
 * Stand-in for wzcsapi.dll, the Wireless Zero Configuration service of Windows Mobile, and for the
 * air around the WLAN adapter. The access points are read from the air file (HITCHHIKER_AIR,
 * default stubs/air.txt; format at the top of stubs/air.txt) at every query. Setting the preferred
 * list makes WZC connect to the first preferred network in the air and write its log records
 * (layout of WzcLogEntry) into the queue "WZCLogQueue", one after another from a thread. The
 * adapter is there only while the air file exists. The preferred list, keys included, lasts across
 * starts in a file (HITCHHIKER_PREFERRED, default stubs/device/lib/preferred): written when it is
 * set, read at the first query.
 * Structures are the 32-bit device layouts: pointers are 4 bytes, memory comes from dev_alloc.
 */
#include <arpa/inet.h>
#include <ctype.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "device.h"

/* INTF_ENTRY: offsets of wszGuid and of the RAW_DATA fields WZC allocates. */
#define INTF_GUID         0
#define INTF_DESCR        4
#define INTF_SSID         40
#define INTF_BSSID        48
#define INTF_BSSIDLIST    56
#define INTF_STSSIDLIST   64
#define INTF_CTRLDATA     72
#define INTF_PREFLIST     0x00040000
#define INTF_BSSIDLIST_F  0x04000000
#define INTF_LIST_SCAN    0x08000000

/* WZC_WLAN_CONFIG, in a WZC_802_11_CONFIG_LIST after NumberOfItems and Index. */
#define CFG_SIZE          196
#define CFG_CTLFLAGS      4
#define CFG_MAC           8
#define CFG_SSID          16
#define CFG_PRIVACY       52
#define CFG_RSSI          56
#define CFG_NETTYPE       60
#define CFG_INFRA         96
#define CFG_KEYLENGTH     112
#define CFG_KEYMATERIAL   116
#define CFG_AUTHMODE      148
#define LIST_HEADER       8
#define WEPK_PRESENT      0x00000001

enum { OPEN, WEP, WPA_PSK };
/* NDIS values: WEP status (privacy) and authentication mode per security. */
static const uint32_t privacy[] = { 1, 0, 4 };
static const uint32_t authMode[] = { 0, 0, 4 };

/* LogID values of the records (WzcLogEntry: log ID, SSID length, SSID[32], BSSID[6], 2 spare). */
enum { LOG_ASSOCIATE = 14, LOG_DISASSOCIATE_FAILURE, LOG_AUTHENTICATE_OPEN, LOG_AUTHENTICATE_WEP,
       LOG_AUTHENTICATE_SUCCESS_OPEN, LOG_AUTHENTICATE_SUCCESS_WEP, LOG_DISASSOCIATE_ASSOC_FAILURE };
#define LOG_SIZE          48
#define LOG_QUEUE         "WZCLogQueue"
#define STEP_DELAY_US     250000
#define MAX_APS           64

typedef struct
{
    char ssid[33];
    uint8_t bssid[6];
    int32_t rssi;
    int security;
    uint8_t key[64];        /* WEP key bytes, or the WPA passphrase */
    size_t keyLength;
    uint32_t dhcp;          /* host order, 0: its DHCP hands out nothing */
} AccessPoint;

typedef struct
{
    unsigned generation;
    int found;
    AccessPoint ap;
    uint8_t config[CFG_SIZE];
} Attempt;

static pthread_mutex_t wzcLock = PTHREAD_MUTEX_INITIALIZER;
static uint8_t *preferred;              /* WZC_802_11_CONFIG_LIST, malloc'd */
static uint32_t preferredSize;
static unsigned generation;
static int associated;
static uint32_t offer;

static uint32_t get32(const uint8_t *p) { uint32_t v; memcpy(&v, p, 4); return v; }
static void put32(uint8_t *p, uint32_t v) { memcpy(p, &v, 4); }
static void *ptr32(const uint8_t *p) { return (void *)(uintptr_t)get32(p); }

/* ---- SHA-1, HMAC-SHA1 and PBKDF2 (the WPA pre-shared key of IEEE 802.11i) ---- */

static uint32_t rol(uint32_t x, int n) { return (x << n) | (x >> (32 - n)); }

static void sha1_block(uint32_t *h, const uint8_t *p)
{
    uint32_t w[80], a = h[0], b = h[1], c = h[2], d = h[3], e = h[4], f, k, t;
    int i;
    for (i = 0; i < 16; i++)
        w[i] = (uint32_t)p[4 * i] << 24 | p[4 * i + 1] << 16 | p[4 * i + 2] << 8 | p[4 * i + 3];
    for (; i < 80; i++)
        w[i] = rol(w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16], 1);
    for (i = 0; i < 80; i++)
    {
        if (i < 20) { f = (b & c) | (~b & d); k = 0x5A827999; }
        else if (i < 40) { f = b ^ c ^ d; k = 0x6ED9EBA1; }
        else if (i < 60) { f = (b & c) | (b & d) | (c & d); k = 0x8F1BBCDC; }
        else { f = b ^ c ^ d; k = 0xCA62C1D6; }
        t = rol(a, 5) + f + e + k + w[i];
        e = d; d = c; c = rol(b, 30); b = a; a = t;
    }
    h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
}

static void sha1(const uint8_t *data, size_t length, uint8_t out[20])
{
    uint32_t h[5] = { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
    uint8_t block[64];
    uint64_t bits = (uint64_t)length * 8;
    size_t i, rest;
    for (i = 0; i + 64 <= length; i += 64)
        sha1_block(h, data + i);
    rest = length - i;
    memset(block, 0, 64);
    memcpy(block, data + i, rest);
    block[rest] = 0x80;
    if (rest >= 56)
    {
        sha1_block(h, block);
        memset(block, 0, 64);
    }
    for (i = 0; i < 8; i++)
        block[63 - i] = (uint8_t)(bits >> (8 * i));
    sha1_block(h, block);
    for (i = 0; i < 20; i++)
        out[i] = (uint8_t)(h[i / 4] >> (24 - 8 * (i % 4)));
}

/* Keys of up to 64 bytes and messages of up to 64 bytes, which is all PBKDF2 here needs. */
static void hmac_sha1(const uint8_t *key, size_t keyLength, const uint8_t *msg, size_t msgLength, uint8_t out[20])
{
    uint8_t buf[128], inner[20];
    size_t i;
    for (i = 0; i < 64; i++)
        buf[i] = (i < keyLength ? key[i] : 0) ^ 0x36;
    memcpy(buf + 64, msg, msgLength);
    sha1(buf, 64 + msgLength, inner);
    for (i = 0; i < 64; i++)
        buf[i] ^= 0x36 ^ 0x5c;
    memcpy(buf + 64, inner, 20);
    sha1(buf, 84, out);
}

static void wpa_psk(const AccessPoint *ap, uint8_t psk[32])
{
    size_t ssidLength = strlen(ap->ssid), offset, i, j;
    uint8_t salt[36], u[20], t[20];
    for (offset = 0; offset < 32; offset += 20)
    {
        memcpy(salt, ap->ssid, ssidLength);
        put32(salt + ssidLength, htonl((uint32_t)(offset / 20 + 1)));
        hmac_sha1(ap->key, ap->keyLength, salt, ssidLength + 4, u);
        memcpy(t, u, 20);
        for (i = 1; i < 4096; i++)
        {
            hmac_sha1(ap->key, ap->keyLength, u, 20, u);
            for (j = 0; j < 20; j++)
                t[j] ^= u[j];
        }
        memcpy(psk + offset, t, offset + 20 > 32 ? 32 - offset : 20);
    }
}

/* ---- The air ---- */

static int hex_value(char c) { return isdigit((unsigned char)c) ? c - '0' : tolower((unsigned char)c) - 'a' + 10; }

static int parse_ap(const char *line, AccessPoint *ap)
{
    char ssid[64], bssid[32], security[16], key[80], dhcp[32];
    unsigned m[6];
    struct in_addr address;
    size_t i, length;
    if (sscanf(line, "%63s %31s %d %15s %79s %31s", ssid, bssid, &ap->rssi, security, key, dhcp) != 6 ||
        ssid[0] == '#' || strlen(ssid) > 32 ||
        sscanf(bssid, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) != 6)
        return 0;
    strcpy(ap->ssid, ssid);
    for (i = 0; i < 6; i++)
        ap->bssid[i] = (uint8_t)m[i];
    if (strcmp(security, "open") == 0) ap->security = OPEN;
    else if (strcmp(security, "wep") == 0) ap->security = WEP;
    else if (strcmp(security, "wpa-psk") == 0) ap->security = WPA_PSK;
    else return 0;

    length = strlen(key);
    if (ap->security == WEP && (length == 10 || length == 26) && strspn(key, "0123456789abcdefABCDEF") == length)
    {
        for (i = 0; i < length / 2; i++)
            ap->key[i] = (uint8_t)(hex_value(key[2 * i]) << 4 | hex_value(key[2 * i + 1]));
        ap->keyLength = length / 2;
    }
    else
    {
        memcpy(ap->key, key, length > 63 ? 63 : length);
        ap->keyLength = ap->security == OPEN ? 0 : (length > 63 ? 63 : length);
    }

    if (strcmp(dhcp, "none") == 0)
        ap->dhcp = 0;
    else if (inet_pton(AF_INET, dhcp, &address) == 1)
        ap->dhcp = ntohl(address.s_addr);
    else
        return 0;
    return 1;
}

static const char *air_path(void)
{
    const char *path = getenv("HITCHHIKER_AIR");
    return path && *path ? path : "stubs/air.txt";
}

/* The radio's switch outside the program: the adapter is there only while the air file exists. */
int dev_air_exists(void) { return access(air_path(), F_OK) == 0; }

/* The access points the adapter hears: the air file while it is powered. */
static int read_air(AccessPoint *aps, int max)
{
    char line[512];
    int count = 0;
    FILE *file;
    if (!dev_adapter_powered() || (file = fopen(air_path(), "r")) == NULL)
        return 0;
    while (count < max && fgets(line, sizeof line, file))
        count += parse_ap(line, &aps[count]);
    fclose(file);
    return count;
}

static void write_config(uint8_t *cfg, const AccessPoint *ap)
{
    memset(cfg, 0, CFG_SIZE);
    put32(cfg, CFG_SIZE);
    memcpy(cfg + CFG_MAC, ap->bssid, 6);
    put32(cfg + CFG_SSID, (uint32_t)strlen(ap->ssid));
    memcpy(cfg + CFG_SSID + 4, ap->ssid, strlen(ap->ssid));
    put32(cfg + CFG_PRIVACY, privacy[ap->security]);
    put32(cfg + CFG_RSSI, (uint32_t)ap->rssi);
    put32(cfg + CFG_NETTYPE, 2);            /* Ndis802_11OFDM24 */
    put32(cfg + CFG_INFRA, 1);              /* Ndis802_11Infrastructure */
    put32(cfg + CFG_AUTHMODE, authMode[ap->security]);
}

static int same_ssid(const uint8_t *cfg, const AccessPoint *ap)
{
    uint32_t length = get32(cfg + CFG_SSID);
    return length == strlen(ap->ssid) && memcmp(cfg + CFG_SSID + 4, ap->ssid, length) == 0;
}

/* ---- The connection and its log ---- */

static void post_log(const Attempt *attempt, uint32_t logId, int withBssid)
{
    static WCHAR *queueName;
    uint8_t record[LOG_SIZE];
    uint32_t ssidLength = get32(attempt->config + CFG_SSID);
    int current;
    usleep(STEP_DELAY_US);
    pthread_mutex_lock(&wzcLock);
    current = attempt->generation == generation;
    if (!queueName)
        queueName = dev_utf8_to_wide(LOG_QUEUE);
    pthread_mutex_unlock(&wzcLock);
    if (!current)
        return;
    memset(record, 0, sizeof record);
    put32(record, logId);
    put32(record + 4, ssidLength > 32 ? 32 : ssidLength);
    memcpy(record + 8, attempt->config + CFG_SSID + 4, 32);
    if (withBssid)
        memcpy(record + 40, attempt->ap.bssid, 6);
    dev_queue_post(queueName, record, sizeof record, 0);
}

static int key_matches(const Attempt *attempt)
{
    const uint8_t *cfg = attempt->config;
    uint32_t length = get32(cfg + CFG_KEYLENGTH);
    uint8_t psk[32];
    if (attempt->ap.security == OPEN)
        return 1;
    if (!(get32(cfg + CFG_CTLFLAGS) & WEPK_PRESENT))
        return 0;
    if (attempt->ap.security == WEP)
        return length == attempt->ap.keyLength && memcmp(cfg + CFG_KEYMATERIAL, attempt->ap.key, length) == 0;
    wpa_psk(&attempt->ap, psk);
    return length == 32 && memcmp(cfg + CFG_KEYMATERIAL, psk, 32) == 0;
}

/* Associate, authenticate, then success or failure; a newer preferred list cuts it short. */
static void *connect_thread(void *arg)
{
    Attempt *attempt = arg;
    int wep = attempt->ap.security != OPEN, ok;
    if (!attempt->found)
        post_log(attempt, LOG_DISASSOCIATE_FAILURE, 0);
    else
    {
        post_log(attempt, LOG_ASSOCIATE, 1);
        post_log(attempt, wep ? LOG_AUTHENTICATE_WEP : LOG_AUTHENTICATE_OPEN, 1);
        ok = key_matches(attempt);
        pthread_mutex_lock(&wzcLock);
        if (ok && attempt->generation == generation)
        {
            associated = 1;
            offer = attempt->ap.dhcp;
        }
        pthread_mutex_unlock(&wzcLock);
        if (ok)
            post_log(attempt, wep ? LOG_AUTHENTICATE_SUCCESS_WEP : LOG_AUTHENTICATE_SUCCESS_OPEN, 1);
        else
            post_log(attempt, LOG_DISASSOCIATE_ASSOC_FAILURE, 1);
    }
    free(attempt);
    return NULL;
}

/* Picks the first preferred network in the air (its own BSSID if that is there). Locked. */
static void start_connect(void)
{
    AccessPoint aps[MAX_APS];
    int count = read_air(aps, MAX_APS), i, j;
    uint32_t items = get32(preferred);
    Attempt *attempt;
    pthread_t thread;
    associated = 0;
    if (items == 0 || (attempt = calloc(1, sizeof *attempt)) == NULL)
        return;
    attempt->generation = generation;
    memcpy(attempt->config, preferred + LIST_HEADER, CFG_SIZE);
    for (i = 0; i < (int)items && !attempt->found; i++)
    {
        const uint8_t *cfg = preferred + LIST_HEADER + i * CFG_SIZE;
        for (j = 0; j < count; j++)
        {
            if (same_ssid(cfg, &aps[j]) && (!attempt->found || memcmp(cfg + CFG_MAC, aps[j].bssid, 6) == 0))
            {
                attempt->found = 1;
                attempt->ap = aps[j];
                memcpy(attempt->config, cfg, CFG_SIZE);
            }
        }
    }
    if (pthread_create(&thread, NULL, connect_thread, attempt) == 0)
        pthread_detach(thread);
    else
        free(attempt);
}

/* The DHCP server of the network WZC connected to (iphlpapi.c): 1 and its address while associated. */
int dev_dhcp_offer(uint32_t *address)
{
    int result;
    pthread_mutex_lock(&wzcLock);
    result = associated && dev_adapter_powered();
    *address = offer;
    pthread_mutex_unlock(&wzcLock);
    return result;
}

/* ---- The preferred list across starts ---- */

static const char *preferred_path(void)
{
    const char *path = getenv("HITCHHIKER_PREFERRED");
    return path && *path ? path : "stubs/device/lib/preferred";
}

/* Locked. Reads the list the last start left, once, before it is first used. */
static void load_preferred(void)
{
    static int loaded;
    FILE *file;
    long size;
    if (loaded)
        return;
    loaded = 1;
    if ((file = fopen(preferred_path(), "rb")) == NULL)
        return;
    if (fseek(file, 0, SEEK_END) == 0 && (size = ftell(file)) >= LIST_HEADER && (preferred = malloc(size)) != NULL)
    {
        rewind(file);
        if (fread(preferred, 1, size, file) == (size_t)size && size >= LIST_HEADER + (int64_t)get32(preferred) * CFG_SIZE)
            preferredSize = size;
        else
            free(preferred), preferred = NULL;
    }
    fclose(file);
}

/* Locked. */
static void save_preferred(void)
{
    FILE *file = fopen(preferred_path(), "wb");
    if (file)
    {
        fwrite(preferred, 1, preferredSize, file);
        fclose(file);
    }
}

/* ---- wzcsapi.dll ---- */

static int is_adapter(const uint8_t *entry)
{
    const WCHAR *guid = ptr32(entry + INTF_GUID);
    WCHAR *name;
    int result;
    if (!guid)
        return 0;
    name = dev_utf8_to_wide(dev_adapter_name());
    result = dev_wcsicmp(guid, name) == 0;
    dev_free(name);
    return result;
}

static void set_raw(uint8_t *entry, int offset, const void *data, uint32_t size)
{
    uint8_t *copy = dev_alloc(size);
    memcpy(copy, data, size);
    put32(entry + offset, size);
    put32(entry + offset + 4, (uint32_t)(uintptr_t)copy);
}

uint32_t WZCEnumInterfaces(const WCHAR *server, uint8_t *table)
{
    WCHAR *name = dev_utf8_to_wide(dev_adapter_name());
    size_t size = (dev_wcslen(name) + 1) * sizeof(WCHAR);
    uint8_t *block = NULL;
    (void)server;
    if (dev_adapter_powered())
    {
        /* One INTF_KEY_ENTRY and its string in one block, freed with one LocalFree. */
        block = dev_alloc(4 + size);
        memcpy(block + 4, name, size);
        put32(block, (uint32_t)(uintptr_t)(block + 4));
    }
    dev_free(name);
    put32(table, block ? 1 : 0);
    put32(table + 4, (uint32_t)(uintptr_t)block);
    return ERROR_SUCCESS;
}

uint32_t WZCQueryInterface(const WCHAR *server, uint32_t inFlags, uint8_t *entry, uint32_t *outFlags)
{
    AccessPoint aps[MAX_APS];
    uint8_t *list;
    int count, i;
    (void)server;
    *outFlags = 0;
    if (!is_adapter(entry))
        return ERROR_FILE_NOT_FOUND;
    if (inFlags & INTF_BSSIDLIST_F)
    {
        count = read_air(aps, MAX_APS);
        list = calloc(1, LIST_HEADER + count * CFG_SIZE);
        put32(list, (uint32_t)count);
        for (i = 0; i < count; i++)
            write_config(list + LIST_HEADER + i * CFG_SIZE, &aps[i]);
        set_raw(entry, INTF_BSSIDLIST, list, LIST_HEADER + count * CFG_SIZE);
        free(list);
        *outFlags |= INTF_BSSIDLIST_F;
    }
    if (inFlags & INTF_PREFLIST)
    {
        static const uint8_t empty[LIST_HEADER];
        pthread_mutex_lock(&wzcLock);
        load_preferred();
        set_raw(entry, INTF_STSSIDLIST, preferred ? preferred : empty, preferred ? preferredSize : LIST_HEADER);
        pthread_mutex_unlock(&wzcLock);
        *outFlags |= INTF_PREFLIST;
    }
    return ERROR_SUCCESS;
}

uint32_t WZCSetInterface(const WCHAR *server, uint32_t inFlags, uint8_t *entry, uint32_t *outFlags)
{
    uint32_t size = get32(entry + INTF_STSSIDLIST);
    const uint8_t *list = ptr32(entry + INTF_STSSIDLIST + 4);
    (void)server;
    *outFlags = 0;
    if (!is_adapter(entry))
        return ERROR_FILE_NOT_FOUND;
    if (!(inFlags & INTF_PREFLIST))
        return ERROR_SUCCESS;
    if (!list || size < LIST_HEADER || size < LIST_HEADER + (uint64_t)get32(list) * CFG_SIZE)
        return ERROR_INVALID_PARAMETER;

    pthread_mutex_lock(&wzcLock);
    load_preferred();
    free(preferred);
    preferred = malloc(size);
    memcpy(preferred, list, size);
    preferredSize = size;
    save_preferred();
    generation++;
    start_connect();
    pthread_mutex_unlock(&wzcLock);
    *outFlags = INTF_PREFLIST;
    return ERROR_SUCCESS;
}

/* A scan: the air file is read again at the next query. */
uint32_t WZCRefreshInterface(const WCHAR *server, uint32_t inFlags, uint8_t *entry, uint32_t *outFlags)
{
    (void)server;
    *outFlags = 0;
    if (!is_adapter(entry))
        return ERROR_FILE_NOT_FOUND;
    *outFlags = inFlags & INTF_LIST_SCAN;
    return ERROR_SUCCESS;
}

/* Frees what WZC allocated inside the entry (not the entry, not wszGuid). */
void WZCDeleteIntfObj(uint8_t *entry)
{
    static const int offsets[] = { INTF_DESCR, INTF_SSID + 4, INTF_BSSID + 4, INTF_BSSIDLIST + 4,
                                   INTF_STSSIDLIST + 4, INTF_CTRLDATA + 4 };
    size_t i;
    for (i = 0; i < sizeof offsets / sizeof offsets[0]; i++)
    {
        void *p = ptr32(entry + offsets[i]);
        if (p)
            dev_free(p);
        put32(entry + offsets[i], 0);
    }
}
