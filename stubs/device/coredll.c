/*
 * Stand-in for coredll.dll, the Windows Mobile OS, and for the devices behind it: memory below
 * 2^31 (LocalAlloc), point-to-point message queues, processes (posix_spawn), power (idle timer,
 * power requirements, SetDevicePower of the WLAN adapter), the NDISUIO driver "UIO1:" and its
 * Bind/Unbind notifications, a loopback serial port "COM1:", an in-memory registry and the OS
 * version of a Windows Mobile 5 device.
 * Errors go to errno as Win32 codes. Strings the C# code passes without CharSet.Unicode arrive as
 * UTF-8; WCHAR data in structures is UTF-16. Pointers and handles handed out fit in 32 bits.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <spawn.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/wait.h>
#include <time.h>
#include "device.h"

#define INFINITE            0xFFFFFFFFu
#define HANDLE_BASE         0x1000
#define MAX_HANDLES         4096
#define POWER_NAME          1
#define NOTIFY_BIND         0x10
#define NOTIFY_UNBIND       0x20
#define NOTIFICATION_SIZE   (4 + 260 * 2 + 8)
#define IOCTL_REQUEST_NOTIFICATION 0x0012081Cu
#define NDIS_DEVICE_CLASS   "{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\"
#define PORT_BUFFER         4096
#define DCB_SIZE            28
#define TIMEOUTS_SIZE       20

/* The OS a Windows Mobile 5 device reports: Windows CE 5.1.1700, VER_PLATFORM_WIN32_CE. */
#define OS_MAJOR 5
#define OS_MINOR 1
#define OS_BUILD 1700
#define OS_PLATFORM 3

extern char **environ;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static uint32_t get32(const void *p) { uint32_t v; memcpy(&v, p, 4); return v; }
static void put32(void *p, uint32_t v) { memcpy(p, &v, 4); }

void dev_set_error(uint32_t code) { errno = (int)code; }

/* Sets the error and returns 0 (FALSE / NULL) for the failure paths. */
static int fail(uint32_t code) { dev_set_error(code); return 0; }

/* ---- Memory ---- */

#define HEADER 16

void *dev_alloc(size_t size)
{
    static uintptr_t hint = 0x10000000;
    size_t length = (size + HEADER + 4095) & ~(size_t)4095;
    int flags = MAP_PRIVATE | MAP_ANONYMOUS;
    uint8_t *p;
#ifdef MAP_32BIT
    flags |= MAP_32BIT;
#endif
    p = mmap((void *)__atomic_load_n(&hint, __ATOMIC_RELAXED), length, PROT_READ | PROT_WRITE, flags, -1, 0);
    if (p == MAP_FAILED)
        return fail(ERROR_NOT_ENOUGH_MEMORY), NULL;
    if ((uintptr_t)p + length > 0x80000000u)
    {
        munmap(p, length);
        return fail(ERROR_NOT_ENOUGH_MEMORY), NULL;
    }
    __atomic_store_n(&hint, (uintptr_t)p + length, __ATOMIC_RELAXED);
    memcpy(p, &length, sizeof length);
    return p + HEADER;
}

void dev_free(void *p)
{
    size_t length;
    if (!p)
        return;
    memcpy(&length, (uint8_t *)p - HEADER, sizeof length);
    munmap((uint8_t *)p - HEADER, length);
}

/* LMEM_FIXED (0) and LMEM_ZEROINIT (0x40); mapped memory is zeroed anyway. */
void *LocalAlloc(uint32_t flags, uint32_t bytes)
{
    void *p;
    if (flags & ~0x40u)
        return fail(ERROR_INVALID_PARAMETER), NULL;
    if ((p = dev_alloc(bytes)) != NULL)
        dev_set_error(ERROR_SUCCESS);
    return p;
}

void *LocalFree(void *p)
{
    dev_free(p);
    dev_set_error(ERROR_SUCCESS);
    return NULL;
}

/* ---- UTF-16 ---- */

size_t dev_wcslen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static WCHAR fold(WCHAR c) { return c >= 'a' && c <= 'z' ? c - 32 : c; }

int dev_wcsicmp(const WCHAR *a, const WCHAR *b)
{
    while (*a && fold(*a) == fold(*b))
        a++, b++;
    return (int)fold(*a) - (int)fold(*b);
}

WCHAR *dev_utf8_to_wide(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    WCHAR *out, *w;
    if (!s || (out = w = dev_alloc((strlen(s) + 1) * sizeof(WCHAR))) == NULL)
        return NULL;
    while (*p)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            *w++ = 0xD800 | ((c - 0x10000) >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        *w++ = (WCHAR)c;
    }
    *w = 0;
    return out;
}

/* ---- Handles: small numbers, each naming one object of one kind ---- */

enum { H_FREE, H_QUEUE, H_PORT, H_NDISUIO, H_PROCESS, H_POWER, H_KEY };

typedef struct Queue Queue;
typedef struct Key Key;

typedef struct
{
    int kind;
    Queue *queue;        /* H_QUEUE: the queue; H_NDISUIO: the queue notifications go to */
    int readAccess;      /* H_QUEUE */
    uint32_t types;      /* H_NDISUIO: the notification types asked for */
    Key *key;            /* H_KEY */
    int number;          /* H_PROCESS: the process id; H_POWER: the device state asked for */
} Handle;

static Handle handles[MAX_HANDLES];

/* Locked. Returns the new handle's number, 0 when the table is full. */
static uint32_t handle_new(int kind, Handle **entry)
{
    int i;
    for (i = 0; i < MAX_HANDLES; i++)
        if (handles[i].kind == H_FREE)
        {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].kind = kind;
            *entry = &handles[i];
            return HANDLE_BASE + 4 * i;
        }
    return 0;
}

/* Locked. The entry of a handle of that kind, or NULL. */
static Handle *handle_get(const void *h, int kind)
{
    uintptr_t value = (uintptr_t)h;
    if (value < HANDLE_BASE || value >= HANDLE_BASE + 4 * MAX_HANDLES || (value - HANDLE_BASE) % 4)
        return NULL;
    return handles[(value - HANDLE_BASE) / 4].kind == kind ? &handles[(value - HANDLE_BASE) / 4] : NULL;
}

/* ---- Message queues ---- */

typedef struct Message
{
    struct Message *next;
    uint32_t size, flags;
    uint8_t data[];
} Message;

struct Queue
{
    Queue *next;
    WCHAR *name;
    uint32_t flags, maxMessages, maxMessageSize, count, highWater;
    uint16_t readers, writers;
    int refs;
    Message *head, *tail;
    pthread_cond_t changed;
};

static Queue *queues;

/* Locked. Alert messages go to the front. Returns 0 when the queue is full. */
static int queue_push(Queue *q, const void *data, uint32_t size, uint32_t flags)
{
    Message *m;
    if ((q->maxMessages && q->count >= q->maxMessages) || (m = malloc(sizeof *m + size)) == NULL)
        return 0;
    m->size = size;
    m->flags = flags;
    memcpy(m->data, data, size);
    m->next = NULL;
    if (flags & 1)
    {
        m->next = q->head;
        q->head = m;
        if (!q->tail)
            q->tail = m;
    }
    else
    {
        if (q->tail)
            q->tail->next = m;
        else
            q->head = m;
        q->tail = m;
    }
    if (++q->count > q->highWater)
        q->highWater = q->count;
    pthread_cond_broadcast(&q->changed);
    return 1;
}

/* Locked. */
static void queue_release(Queue *q)
{
    Queue **link;
    if (--q->refs > 0)
        return;
    for (link = &queues; *link != q; link = &(*link)->next)
        ;
    *link = q->next;
    while (q->head)
    {
        Message *m = q->head;
        q->head = m->next;
        free(m);
    }
    pthread_cond_destroy(&q->changed);
    dev_free(q->name);
    free(q);
}

/* Locked. Waits on the queue's condition until the deadline; 0 when it has passed. */
static int queue_wait(Queue *q, uint32_t timeout, const struct timespec *deadline)
{
    if (timeout == INFINITE)
        return pthread_cond_wait(&q->changed, &lock) == 0;
    return timeout != 0 && pthread_cond_timedwait(&q->changed, &lock, deadline) == 0;
}

static void deadline_after(clockid_t clock, uint32_t ms, struct timespec *t)
{
    clock_gettime(clock, t);
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000;
    if (t->tv_nsec >= 1000000000)
        t->tv_sec++, t->tv_nsec -= 1000000000;
}

/* MSGQUEUEOPTIONS: dwSize (20), dwFlags, dwMaxMessages (0: no limit), cbMaxMessage, bReadAccess. */
void *CreateMsgQueue(const char *name, const uint8_t *options)
{
    WCHAR *wide;
    Queue *q;
    Handle *entry;
    uint32_t handle, error = ERROR_SUCCESS;
    if (!options || get32(options) != 20 || get32(options + 12) == 0)
        return fail(ERROR_INVALID_PARAMETER), NULL;
    wide = dev_utf8_to_wide(name);
    pthread_mutex_lock(&lock);
    for (q = queues; q && !(wide && q->name && dev_wcsicmp(q->name, wide) == 0); q = q->next)
        ;
    if (q)
        error = ERROR_ALREADY_EXISTS;
    else if ((q = calloc(1, sizeof *q)) != NULL)
    {
        pthread_condattr_t attr;
        pthread_condattr_init(&attr);
        pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
        pthread_cond_init(&q->changed, &attr);
        pthread_condattr_destroy(&attr);
        q->name = wide;
        wide = NULL;
        q->flags = get32(options + 4);
        q->maxMessages = get32(options + 8);
        q->maxMessageSize = get32(options + 12);
        q->next = queues;
        queues = q;
    }
    if (!q || (handle = handle_new(H_QUEUE, &entry)) == 0)
    {
        if (q && !q->refs)
            q->refs = 1, queue_release(q);
        pthread_mutex_unlock(&lock);
        dev_free(wide);
        return fail(ERROR_NOT_ENOUGH_MEMORY), NULL;
    }
    q->refs++;
    entry->queue = q;
    entry->readAccess = get32(options + 16) != 0;
    if (entry->readAccess)
        q->readers++;
    else
        q->writers++;
    pthread_mutex_unlock(&lock);
    dev_free(wide);
    dev_set_error(error);
    return (void *)(uintptr_t)handle;
}

/* Waits up to timeout ms for a message; a message larger than the buffer stays queued. */
int ReadMsgQueue(void *h, uint8_t *buffer, uint32_t size, uint32_t *read, uint32_t timeout, uint32_t *flags)
{
    Handle *entry;
    Queue *q;
    struct timespec deadline;
    uint32_t error = ERROR_SUCCESS;
    deadline_after(CLOCK_MONOTONIC, timeout, &deadline);
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_QUEUE)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else if (!entry->readAccess)
        error = ERROR_ACCESS_DENIED;
    else
    {
        q = entry->queue;
        q->refs++;
        while (!q->head && handle_get(h, H_QUEUE) == entry && entry->queue == q)
            if (!queue_wait(q, timeout, &deadline))
                break;
        if (handle_get(h, H_QUEUE) != entry || entry->queue != q)
            error = ERROR_INVALID_HANDLE;
        else if (!q->head)
            error = ERROR_TIMEOUT;
        else if (q->head->size > size)
            error = ERROR_INSUFFICIENT_BUFFER;
        else
        {
            Message *m = q->head;
            if ((q->head = m->next) == NULL)
                q->tail = NULL;
            q->count--;
            memcpy(buffer, m->data, m->size);
            *read = m->size;
            if (flags)
                *flags = m->flags;
            free(m);
            pthread_cond_broadcast(&q->changed);
        }
        queue_release(q);
    }
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error == ERROR_SUCCESS;
}

/* Waits up to timeout ms for room in a full queue. */
int WriteMsgQueue(void *h, const uint8_t *data, uint32_t size, uint32_t timeout, uint32_t flags)
{
    Handle *entry;
    Queue *q;
    struct timespec deadline;
    uint32_t error = ERROR_SUCCESS;
    deadline_after(CLOCK_MONOTONIC, timeout, &deadline);
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_QUEUE)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else if (entry->readAccess)
        error = ERROR_ACCESS_DENIED;
    else if (size > entry->queue->maxMessageSize)
        error = ERROR_INSUFFICIENT_BUFFER;
    else
    {
        q = entry->queue;
        q->refs++;
        while (handle_get(h, H_QUEUE) == entry && entry->queue == q && !queue_push(q, data, size, flags))
            if (!queue_wait(q, timeout, &deadline))
            {
                error = ERROR_TIMEOUT;
                break;
            }
        if (handle_get(h, H_QUEUE) != entry || entry->queue != q)
            error = ERROR_INVALID_HANDLE;
        queue_release(q);
    }
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error == ERROR_SUCCESS;
}

/* MSGQUEUEINFO: dwSize (at least 28), dwFlags, dwMaxMessages, cbMaxMessage, dwCurrentMessages,
 * dwMaxQueueMessages (the most ever queued), wNumReaders, wNumWriters. */
int GetMsgQueueInfo(void *h, uint8_t *info)
{
    Handle *entry;
    uint32_t error = ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_QUEUE)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else if (!info || get32(info) < 28)
        error = ERROR_INVALID_PARAMETER;
    else
    {
        Queue *q = entry->queue;
        put32(info + 4, q->flags);
        put32(info + 8, q->maxMessages);
        put32(info + 12, q->maxMessageSize);
        put32(info + 16, q->count);
        put32(info + 20, q->highWater);
        memcpy(info + 24, &q->readers, 2);
        memcpy(info + 26, &q->writers, 2);
    }
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error == ERROR_SUCCESS;
}

int CloseMsgQueue(void *h)
{
    Handle *entry;
    Queue *q;
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_QUEUE)) == NULL)
    {
        pthread_mutex_unlock(&lock);
        return fail(ERROR_INVALID_HANDLE);
    }
    q = entry->queue;
    if (entry->readAccess)
        q->readers--;
    else
        q->writers--;
    entry->kind = H_FREE;
    pthread_cond_broadcast(&q->changed);
    queue_release(q);
    pthread_mutex_unlock(&lock);
    dev_set_error(ERROR_SUCCESS);
    return 1;
}

int dev_queue_post(const WCHAR *name, const void *data, uint32_t size, uint32_t flags)
{
    Queue *q;
    int posted = 0;
    pthread_mutex_lock(&lock);
    for (q = queues; name && q && !(q->name && dev_wcsicmp(q->name, name) == 0); q = q->next)
        ;
    if (q && size <= q->maxMessageSize)
        posted = queue_push(q, data, size, flags);
    pthread_mutex_unlock(&lock);
    return posted;
}

/* ---- Processes ---- */

static void *reap(void *pid)
{
    int status;
    waitpid((pid_t)(intptr_t)pid, &status, 0);
    return NULL;
}

/* Splits a command line at blanks; double quotes group. Returns the argument count. */
static int split(char *line, char **argv, int max)
{
    int argc = 0;
    while (*line && argc < max)
    {
        char *out;
        while (*line == ' ' || *line == '\t')
            line++;
        if (!*line)
            break;
        argv[argc++] = out = line;
        for (int quoted = 0; *line && (quoted || (*line != ' ' && *line != '\t')); line++)
            if (*line == '"')
                quoted = !quoted;
            else
                *out++ = *line;
        if (*line)
            line++;
        *out = 0;
    }
    return argc;
}

/* CE passes the arguments without the program name. PROCESS_INFORMATION is 16 bytes: process
 * handle, thread handle, process id, thread id (the Linux main thread's id is the process id). */
int CreateProcess(const char *image, const char *cmdLine, void *pa, void *ta, int inherit, uint32_t create,
                  void *env, const char *dir, void *startup, uint8_t *info)
{
    char *line, *argv[64];
    pid_t pid;
    pthread_t thread;
    Handle *process, *mainThread;
    uint32_t hp, ht;
    int result;
    if (!image || !*image || !info)
        return fail(ERROR_INVALID_PARAMETER);
    line = strdup(cmdLine ? cmdLine : "");
    argv[0] = (char *)image;
    argv[1 + split(line, argv + 1, 62)] = NULL;
    result = posix_spawnp(&pid, image, NULL, NULL, argv, environ);
    free(line);
    if (result != 0)
        return fail(result == ENOENT || result == ENOTDIR ? ERROR_FILE_NOT_FOUND : result == EACCES ? ERROR_ACCESS_DENIED : ERROR_INVALID_PARAMETER);
    if (pthread_create(&thread, NULL, reap, (void *)(intptr_t)pid) == 0)
        pthread_detach(thread);
    pthread_mutex_lock(&lock);
    hp = handle_new(H_PROCESS, &process);
    if (hp)
        process->number = pid;
    ht = handle_new(H_PROCESS, &mainThread);
    if (ht)
        mainThread->number = pid;
    pthread_mutex_unlock(&lock);
    put32(info, hp);
    put32(info + 4, ht);
    put32(info + 8, (uint32_t)pid);
    put32(info + 12, (uint32_t)pid);
    dev_set_error(ERROR_SUCCESS);
    return 1;
}

/* ---- Power ---- */

static struct timespec idleTimerReset;
static volatile int adapterPowered = 1;

void SystemIdleTimerReset(void)
{
    pthread_mutex_lock(&lock);
    clock_gettime(CLOCK_MONOTONIC, &idleTimerReset);
    pthread_mutex_unlock(&lock);
}

/* Kept as a handle holding the device state asked for. */
void *SetPowerRequirement(const WCHAR *device, int state, uint32_t deviceFlags, void *system, uint32_t stateFlags)
{
    Handle *entry;
    uint32_t handle;
    if (!device || !*device || !(deviceFlags & POWER_NAME) || state < 0 || state > 4)
        return fail(ERROR_INVALID_PARAMETER), NULL;
    pthread_mutex_lock(&lock);
    handle = handle_new(H_POWER, &entry);
    if (handle)
        entry->number = state;
    pthread_mutex_unlock(&lock);
    if (!handle)
        return fail(ERROR_NOT_ENOUGH_MEMORY), NULL;
    dev_set_error(ERROR_SUCCESS);
    return (void *)(uintptr_t)handle;
}

uint32_t ReleasePowerRequirement(void *h)
{
    Handle *entry;
    uint32_t error = ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_POWER)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else
        entry->kind = H_FREE;
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error;
}

const char *dev_adapter_name(void) { return "WLAN1"; }

int dev_adapter_powered(void) { return adapterPowered && dev_air_exists(); }

/* D4 turns the WLAN adapter off, D0 to D3 on; a change makes NDISUIO report Unbind or Bind
 * (NDISUIO_DEVICE_NOTIFICATION: type, the adapter name in 260 WCHARs, status offset and size). */
uint32_t SetDevicePower(const char *device, uint32_t flags, int state)
{
    char name[300];
    uint8_t notification[NOTIFICATION_SIZE];
    WCHAR *adapter;
    int i, powered = state != 4;
    strcpy(name, NDIS_DEVICE_CLASS);
    strcat(name, dev_adapter_name());
    if (!(flags & POWER_NAME) || state < 0 || state > 4 || !device)
        return fail(ERROR_INVALID_PARAMETER), ERROR_INVALID_PARAMETER;
    if (strcasecmp(device, name) != 0)
        return fail(ERROR_FILE_NOT_FOUND), ERROR_FILE_NOT_FOUND;
    memset(notification, 0, sizeof notification);
    put32(notification, powered ? NOTIFY_BIND : NOTIFY_UNBIND);
    adapter = dev_utf8_to_wide(dev_adapter_name());
    memcpy(notification + 4, adapter, dev_wcslen(adapter) * sizeof(WCHAR));
    dev_free(adapter);
    pthread_mutex_lock(&lock);
    if (powered != adapterPowered)
    {
        adapterPowered = powered;
        for (i = 0; i < MAX_HANDLES; i++)
            if (handles[i].kind == H_NDISUIO && handles[i].queue && (handles[i].types & get32(notification)))
                queue_push(handles[i].queue, notification, sizeof notification, 0);
    }
    pthread_mutex_unlock(&lock);
    dev_set_error(ERROR_SUCCESS);
    return ERROR_SUCCESS;
}

/* ---- Devices: COM1: (loopback) and UIO1: (NDISUIO) ---- */

static struct
{
    int open;
    uint8_t dcb[DCB_SIZE], timeouts[TIMEOUTS_SIZE];
    uint8_t buffer[PORT_BUFFER];
    uint32_t start, count, errors;
    pthread_cond_t arrived;
} port = { .arrived = PTHREAD_COND_INITIALIZER };

static const char *const devices[] = { "COM1:", "UIO1:" };

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                 uint32_t attributes, void *templateFile)
{
    Handle *entry;
    uint32_t handle = 0, error = ERROR_SUCCESS;
    int com = name && strcasecmp(name, devices[0]) == 0;
    if (!com && !(name && strcasecmp(name, devices[1]) == 0))
        return fail(ERROR_FILE_NOT_FOUND), (void *)(intptr_t)-1;
    pthread_mutex_lock(&lock);
    if (com && port.open)
        error = ERROR_ACCESS_DENIED;
    else if ((handle = handle_new(com ? H_PORT : H_NDISUIO, &entry)) == 0)
        error = ERROR_NOT_ENOUGH_MEMORY;
    else if (com)
    {
        port.open = 1;
        port.start = port.count = port.errors = 0;
        memset(port.dcb, 0, DCB_SIZE);
        put32(port.dcb, DCB_SIZE);
        put32(port.dcb + 4, 9600);
        put32(port.dcb + 8, 1);
        port.dcb[18] = 8;
        memset(port.timeouts, 0, TIMEOUTS_SIZE);
    }
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error ? (void *)(intptr_t)-1 : (void *)(uintptr_t)handle;
}

/* Locked. Ends an NDISUIO handle's notification request. */
static void cancel_notification(Handle *entry)
{
    if (entry->queue)
        entry->queue->writers--, queue_release(entry->queue);
    entry->queue = NULL;
}

int CloseHandle(void *h)
{
    Handle *entry;
    uint32_t error = ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_PORT)) != NULL)
        port.open = 0, pthread_cond_broadcast(&port.arrived);
    else if ((entry = handle_get(h, H_NDISUIO)) != NULL)
        cancel_notification(entry);
    else if ((entry = handle_get(h, H_PROCESS)) == NULL)
        error = ERROR_INVALID_HANDLE;
    if (entry)
        entry->kind = H_FREE;
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error == ERROR_SUCCESS;
}

/* NDISUIO_REQUEST_NOTIFICATION: the queue handle (32 bits), then the notification types. NDISUIO
 * writes into that queue until the request is cancelled or the handle closed. */
int DeviceIoControl(void *h, uint32_t code, const uint8_t *in, uint32_t inSize, void *out, uint32_t outSize,
                    uint32_t *returned, void *overlapped)
{
    Handle *entry, *queue;
    uint32_t error = ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if ((entry = handle_get(h, H_NDISUIO)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else if (code != IOCTL_REQUEST_NOTIFICATION)
        error = ERROR_NOT_SUPPORTED;
    else if (!in || inSize < 8)
        error = ERROR_INVALID_PARAMETER;
    else if ((queue = handle_get((void *)(uintptr_t)get32(in), H_QUEUE)) == NULL)
        error = ERROR_INVALID_HANDLE;
    else
    {
        cancel_notification(entry);
        entry->queue = queue->queue;
        entry->queue->refs++;
        entry->queue->writers++;
        entry->types = get32(in + 4);
    }
    pthread_mutex_unlock(&lock);
    if (returned)
        *returned = 0;
    dev_set_error(error);
    return error == ERROR_SUCCESS;
}

/* Locked. The open COM1: of a handle, or 0 with the error set. */
static int port_of(void *h)
{
    return handle_get(h, H_PORT) != NULL ? 1 : fail(ERROR_INVALID_HANDLE);
}

/* Copies a settings block of COM1: (to the caller for Get, from it for Set). */
static int port_copy(void *h, void *to, const void *from, size_t size)
{
    int ok;
    pthread_mutex_lock(&lock);
    if ((ok = port_of(h)))
        memcpy(to, from, size);
    pthread_mutex_unlock(&lock);
    if (ok)
        dev_set_error(ERROR_SUCCESS);
    return ok;
}

int GetCommState(void *h, uint8_t *dcb) { return port_copy(h, dcb, port.dcb, DCB_SIZE); }

int GetCommTimeouts(void *h, uint8_t *timeouts) { return port_copy(h, timeouts, port.timeouts, TIMEOUTS_SIZE); }

int SetCommTimeouts(void *h, const uint8_t *timeouts) { return port_copy(h, port.timeouts, timeouts, TIMEOUTS_SIZE); }

/* DCB: DCBlength, BaudRate, flags, wReserved, XonLim, XoffLim, ByteSize (5 to 8), ... */
int SetCommState(void *h, const uint8_t *dcb)
{
    if (get32(dcb + 4) == 0 || dcb[18] < 5 || dcb[18] > 8)
        return fail(ERROR_INVALID_PARAMETER);
    return port_copy(h, port.dcb, dcb, DCB_SIZE);
}

/* Returns and clears the error bits (CE_RXOVER when written bytes found the buffer full);
 * COMSTAT: flags, cbInQue, cbOutQue. */
int ClearCommError(void *h, uint32_t *errors, uint8_t *stat)
{
    int ok;
    pthread_mutex_lock(&lock);
    if ((ok = port_of(h)))
    {
        if (errors)
            *errors = port.errors;
        port.errors = 0;
        if (stat)
            put32(stat, 0), put32(stat + 4, port.count), put32(stat + 8, 0);
    }
    pthread_mutex_unlock(&lock);
    if (ok)
        dev_set_error(ERROR_SUCCESS);
    return ok;
}

/* The loopback: what is written arrives in the receive buffer; what does not fit is lost. */
int WriteFile(void *h, const uint8_t *data, uint32_t size, uint32_t *written, void *overlapped)
{
    uint32_t i;
    int ok;
    pthread_mutex_lock(&lock);
    if ((ok = port_of(h)))
    {
        for (i = 0; i < size; i++)
            if (port.count < PORT_BUFFER)
                port.buffer[(port.start + port.count++) % PORT_BUFFER] = data[i];
            else
                port.errors |= 1;
        *written = size;
        pthread_cond_broadcast(&port.arrived);
    }
    pthread_mutex_unlock(&lock);
    if (ok)
        dev_set_error(ERROR_SUCCESS);
    return ok;
}

/* COMMTIMEOUTS: ReadIntervalTimeout MAXDWORD with both totals 0 returns what is buffered at
 * once; otherwise it waits for size bytes up to multiplier * size + constant ms (0: forever). */
int ReadFile(void *h, uint8_t *data, uint32_t size, uint32_t *read, void *overlapped)
{
    struct timespec deadline;
    uint32_t n = 0, total;
    int ok, immediate;
    pthread_mutex_lock(&lock);
    if ((ok = port_of(h)))
    {
        total = get32(port.timeouts + 4) * size + get32(port.timeouts + 8);
        immediate = get32(port.timeouts) == INFINITE && total == 0;
        deadline_after(CLOCK_REALTIME, total, &deadline);
        while (!immediate && port.open && port.count < size)
            if ((total ? pthread_cond_timedwait(&port.arrived, &lock, &deadline) : pthread_cond_wait(&port.arrived, &lock)) != 0)
                break;
        for (; n < size && port.count; n++, port.count--, port.start = (port.start + 1) % PORT_BUFFER)
            data[n] = port.buffer[port.start];
        *read = n;
    }
    pthread_mutex_unlock(&lock);
    if (ok)
        dev_set_error(ERROR_SUCCESS);
    return ok;
}

/* The active devices' names, UTF-16, each NUL-terminated, a second NUL at the end. */
uint32_t EnumDevices(WCHAR *list, uint32_t *size)
{
    uint32_t needed = 1, i, k, n = 0;
    for (i = 0; i < sizeof devices / sizeof devices[0]; i++)
        needed += strlen(devices[i]) + 1;
    needed *= sizeof(WCHAR);
    if (!list || !size)
        return fail(ERROR_INVALID_PARAMETER), ERROR_INVALID_PARAMETER;
    if (*size < needed)
    {
        *size = needed;
        return fail(ERROR_INSUFFICIENT_BUFFER), ERROR_INSUFFICIENT_BUFFER;
    }
    for (i = 0; i < sizeof devices / sizeof devices[0]; i++)
    {
        for (k = 0; devices[i][k]; k++)
            list[n++] = (WCHAR)devices[i][k];
        list[n++] = 0;
    }
    list[n] = 0;
    *size = needed;
    dev_set_error(ERROR_SUCCESS);
    return ERROR_SUCCESS;
}

/* ---- Registry: keys under the four predefined roots, kept in memory ---- */

typedef struct Value
{
    struct Value *next;
    char *name;
    uint32_t type, size;
    uint8_t *data;
} Value;

struct Key
{
    Key *next, *children;
    char *name;
    Value *values;
};

static Key roots[4];

/* Locked. HKEY_CLASSES_ROOT (0x80000000) to HKEY_USERS (0x80000003) or an open key. The C# code
 * widens the root constants with their sign, so only the low 32 bits count. */
static Key *key_of(void *h)
{
    uint32_t value = (uint32_t)(uintptr_t)h;
    Handle *entry;
    if (value >= 0x80000000u && value <= 0x80000003u)
        return &roots[value - 0x80000000u];
    return (entry = handle_get((void *)(uintptr_t)value, H_KEY)) ? entry->key : NULL;
}

/* Locked. Follows a path of names split by backslashes; creates missing keys when asked. */
static Key *key_walk(Key *key, const char *path, int create, int *created)
{
    while (key && path && *path)
    {
        const char *end = strchr(path, '\\');
        size_t length = end ? (size_t)(end - path) : strlen(path);
        Key *child;
        for (child = key->children; child && !(strlen(child->name) == length && strncasecmp(child->name, path, length) == 0); child = child->next)
            ;
        if (!child && create && length && (child = calloc(1, sizeof *child)) != NULL)
        {
            child->name = strndup(path, length);
            child->next = key->children;
            key->children = child;
            *created = 1;
        }
        key = length ? child : key;
        path = end ? end + 1 : NULL;
    }
    return key;
}

static Value **value_find(Key *key, const char *name)
{
    Value **link;
    for (link = &key->values; *link && strcasecmp((*link)->name, name ? name : "") != 0; link = &(*link)->next)
        ;
    return link;
}

/* Locked. Opens or creates the key and writes its new handle as 32 bits. */
static uint32_t key_open(void *h, const char *subKey, int create, uint32_t *result, uint32_t *disposition)
{
    Key *key = key_of(h);
    Handle *entry;
    int created = 0;
    uint32_t handle;
    if (!key)
        return ERROR_INVALID_HANDLE;
    if (!result)
        return ERROR_INVALID_PARAMETER;
    if ((key = key_walk(key, subKey, create, &created)) == NULL)
        return ERROR_FILE_NOT_FOUND;
    if ((handle = handle_new(H_KEY, &entry)) == 0)
        return ERROR_NOT_ENOUGH_MEMORY;
    entry->key = key;
    put32(result, handle);
    if (disposition)
        *disposition = created ? 1 : 2;
    return ERROR_SUCCESS;
}

static uint32_t done(uint32_t error)
{
    pthread_mutex_unlock(&lock);
    dev_set_error(error);
    return error;
}

uint32_t RegOpenKeyEx(void *h, const char *subKey, uint32_t options, void *sam, uint32_t *result)
{
    pthread_mutex_lock(&lock);
    return done(key_open(h, subKey, 0, result, NULL));
}

uint32_t RegCreateKeyEx(void *h, const char *subKey, uint32_t reserved, const char *keyClass, uint32_t options,
                        void *sam, void *security, uint32_t *result, uint32_t *disposition)
{
    pthread_mutex_lock(&lock);
    return done(key_open(h, subKey, 1, result, disposition));
}

uint32_t RegCloseKey(void *h)
{
    uint32_t value = (uint32_t)(uintptr_t)h;
    Handle *entry;
    pthread_mutex_lock(&lock);
    if (value >= 0x80000000u && value <= 0x80000003u)
        return done(ERROR_SUCCESS);
    if ((entry = handle_get((void *)(uintptr_t)value, H_KEY)) == NULL)
        return done(ERROR_INVALID_HANDLE);
    entry->kind = H_FREE;
    return done(ERROR_SUCCESS);
}

/* Without data only the size is asked; a buffer too small gets ERROR_MORE_DATA and the size. */
uint32_t RegQueryValueEx(void *h, const char *name, void *reserved, uint32_t *type, uint8_t *data, uint32_t *size)
{
    Key *key;
    Value *value;
    pthread_mutex_lock(&lock);
    if ((key = key_of(h)) == NULL)
        return done(ERROR_INVALID_HANDLE);
    if ((value = *value_find(key, name)) == NULL)
        return done(ERROR_FILE_NOT_FOUND);
    if (type)
        *type = value->type;
    if (data && (!size || *size < value->size))
    {
        if (size)
            *size = value->size;
        return done(size ? ERROR_MORE_DATA : ERROR_INVALID_PARAMETER);
    }
    if (data)
        memcpy(data, value->data, value->size);
    if (size)
        *size = value->size;
    return done(ERROR_SUCCESS);
}

uint32_t RegSetValueEx(void *h, const char *name, uint32_t reserved, uint32_t type, const uint8_t *data, uint32_t size)
{
    Key *key;
    Value **link, *value;
    uint8_t *copy;
    pthread_mutex_lock(&lock);
    if ((key = key_of(h)) == NULL)
        return done(ERROR_INVALID_HANDLE);
    if (!data && size)
        return done(ERROR_INVALID_PARAMETER);
    if ((copy = malloc(size ? size : 1)) == NULL)
        return done(ERROR_NOT_ENOUGH_MEMORY);
    if (size)
        memcpy(copy, data, size);
    link = value_find(key, name);
    if ((value = *link) == NULL)
    {
        if ((value = *link = calloc(1, sizeof *value)) == NULL)
            return free(copy), done(ERROR_NOT_ENOUGH_MEMORY);
        value->name = strdup(name ? name : "");
    }
    free(value->data);
    value->data = copy;
    value->size = size;
    value->type = type;
    return done(ERROR_SUCCESS);
}

uint32_t RegDeleteValue(void *h, const char *name)
{
    Key *key;
    Value **link, *value;
    pthread_mutex_lock(&lock);
    if ((key = key_of(h)) == NULL)
        return done(ERROR_INVALID_HANDLE);
    if ((value = *(link = value_find(key, name))) == NULL)
        return done(ERROR_FILE_NOT_FOUND);
    *link = value->next;
    free(value->name);
    free(value->data);
    free(value);
    return done(ERROR_SUCCESS);
}

/* ---- OS version ---- */

/* OSVERSIONINFOW: dwOSVersionInfoSize (276), major, minor, build, platform, szCSDVersion[128]. */
int GetVersionExW(uint8_t *info)
{
    if (!info || get32(info) != 20 + 128 * sizeof(WCHAR))
        return fail(ERROR_INVALID_PARAMETER);
    put32(info + 4, OS_MAJOR);
    put32(info + 8, OS_MINOR);
    put32(info + 12, OS_BUILD);
    put32(info + 16, OS_PLATFORM);
    memset(info + 20, 0, 128 * sizeof(WCHAR));
    dev_set_error(ERROR_SUCCESS);
    return 1;
}
