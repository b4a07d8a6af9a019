/*
 * Stand-in for the Windows Mobile device (coredll, wzcsapi, iphlpapi, NDISUIO, the WLAN radio).
 * Shared state of the one library that answers the three DLL names; see README "Stand-ins".
 */
#ifndef DEVICE_H
#define DEVICE_H

#include <stddef.h>
#include <stdint.h>

typedef uint16_t WCHAR;

/* Win32 error codes the stand-in reports through errno (SetLastError=true reads errno). */
#define ERROR_SUCCESS             0
#define ERROR_FILE_NOT_FOUND      2
#define ERROR_ACCESS_DENIED       5
#define ERROR_INVALID_HANDLE      6
#define ERROR_NOT_ENOUGH_MEMORY   8
#define ERROR_NOT_SUPPORTED       50
#define ERROR_INVALID_PARAMETER   87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS      183
#define ERROR_MORE_DATA           234
#define ERROR_NO_MORE_ITEMS       259
#define ERROR_NOT_FOUND           1168
#define ERROR_TIMEOUT             1460

void dev_set_error(uint32_t code);

/* Memory below 2^31, as the program reads pointers as 32-bit values (LocalAlloc/LocalFree). */
void *dev_alloc(size_t size);
void dev_free(void *p);

/* UTF-16 helpers. */
size_t dev_wcslen(const WCHAR *s);
int dev_wcsicmp(const WCHAR *a, const WCHAR *b);
WCHAR *dev_utf8_to_wide(const char *s);         /* with dev_alloc */

/* Posts a message into the named point-to-point message queue (CreateMsgQueue names), as
 * another process would, without waiting: returns 1 when queued, 0 (nothing done) when no queue
 * of that name is open, the queue is full or the message is larger than its maximum. */
int dev_queue_post(const WCHAR *name, const void *data, uint32_t size, uint32_t flags);

/* The WLAN adapter: its name, its power (1 on, 0 off; off too while the air file is missing), and
 * its IP address (host order, 0 none). */
const char *dev_adapter_name(void);
int dev_adapter_powered(void);
int dev_air_exists(void);                       /* wzc.c */
uint32_t dev_adapter_address(void);
void dev_set_adapter_address(uint32_t address);

#endif
