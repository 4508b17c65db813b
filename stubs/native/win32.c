/*
 * Stand-in for the Windows API entries that the project declares with DllImport
 * (kernel32, advapi32, user32, iphlpapi). Mono maps those DLL names to this library
 * with <dllmap> lines in the calling assembly's .config file. Each entry does its work
 * on Linux: the machine architecture from uname, SIDs in their binary layout, the TCP
 * table from /proc/net/tcp with the owning process of each socket, and LogonUser
 * against the local accounts this stand-in keeps (the file "local-accounts" beside it).
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>
#include <arpa/inet.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_SID 1337
#define ERROR_LOGON_FAILURE 1326

/* kernel32 */

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

static void fill_system_info(SYSTEM_INFO *info, int native)
{
    struct utsname name;
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);

    memset(info, 0, sizeof(*info));
    info->wProcessorArchitecture = 0xFFFF;
    if (uname(&name) == 0) {
        if (strcmp(name.machine, "x86_64") == 0)
            info->wProcessorArchitecture = 9;  /* AMD64 */
        else if (strcmp(name.machine, "ia64") == 0)
            info->wProcessorArchitecture = 6;  /* IA64 */
        else if (name.machine[0] == 'i' && strcmp(name.machine + 2, "86") == 0)
            info->wProcessorArchitecture = 0;  /* INTEL */
    }
    /* A 32-bit process on a 64-bit machine is told x86 unless it asks for the native view. */
    if (!native && sizeof(void *) == 4 && info->wProcessorArchitecture != 0xFFFF)
        info->wProcessorArchitecture = 0;
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = cpus > 0 ? (uint32_t)cpus : 1;
    info->dwActiveProcessorMask = cpus >= (long)(8 * sizeof(uintptr_t)) ? ~(uintptr_t)0 : (((uintptr_t)1 << info->dwNumberOfProcessors) - 1);
    info->dwAllocationGranularity = 65536;
}

void GetNativeSystemInfo(SYSTEM_INFO *info) { fill_system_info(info, 1); }

void GetSystemInfo(SYSTEM_INFO *info) { fill_system_info(info, 0); }

/* Logon tokens are user ids, so there is nothing to release. */
int CloseHandle(intptr_t handle) { (void)handle; return 1; }

/* user32: no window manager is driven from here, so no window is brought forward. */
int SetForegroundWindow(intptr_t window) { (void)window; return 0; }

/* advapi32 */

int ConvertStringSidToSidA(const char *text, void **sid)
{
    uint64_t authority;
    uint32_t sub[15];
    int count = 0;
    char *end;
    const char *p = text;
    unsigned char *out;

    *sid = NULL;
    if (p == NULL || (p[0] != 'S' && p[0] != 's') || p[1] != '-' || p[2] != '1' || p[3] != '-') {
        errno = ERROR_INVALID_SID;
        return 0;
    }
    p += 4;
    authority = strtoull(p, &end, 10);
    if (end == p || authority > 0xFFFFFFFFFFFFULL) {
        errno = ERROR_INVALID_SID;
        return 0;
    }
    p = end;
    while (*p == '-') {
        unsigned long long value = strtoull(p + 1, &end, 10);
        if (end == p + 1 || count == 15 || value > 0xFFFFFFFFULL) {
            errno = ERROR_INVALID_SID;
            return 0;
        }
        sub[count++] = (uint32_t)value;
        p = end;
    }
    if (*p != '\0') {
        errno = ERROR_INVALID_SID;
        return 0;
    }
    out = malloc(8 + 4 * count);
    out[0] = 1;
    out[1] = (unsigned char)count;
    for (int i = 0; i < 6; i++)
        out[2 + i] = (unsigned char)(authority >> (8 * (5 - i)));
    for (int i = 0; i < count; i++)
        for (int b = 0; b < 4; b++)
            out[8 + 4 * i + b] = (unsigned char)(sub[i] >> (8 * b));
    *sid = out;
    return 1;
}

int GetLengthSid(const unsigned char *sid) { return sid == NULL ? 0 : 8 + 4 * sid[1]; }

/* The accounts file sits beside this library: one "name:password:SID:group SIDs" line each. */
static int account_matches(const char *user, const char *password)
{
    Dl_info self;
    char path[4096];
    char line[1024];
    FILE *file;
    int found = 0;

    if (user == NULL || password == NULL || !dladdr((void *)account_matches, &self) || self.dli_fname == NULL)
        return 0;
    snprintf(path, sizeof(path), "%s", self.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof(path) - (slash ? (size_t)(slash + 1 - path) : 0), "local-accounts");
    file = fopen(path, "r");
    if (file == NULL)
        return 0;
    while (!found && fgets(line, sizeof(line), file)) {
        char *name = line;
        char *pass = strchr(name, ':');
        if (line[0] == '#' || pass == NULL)
            continue;
        *pass++ = '\0';
        char *rest = strchr(pass, ':');
        if (rest != NULL)
            *rest = '\0';
        else
            pass[strcspn(pass, "\r\n")] = '\0';
        found = strcasecmp(name, user) == 0 && strcmp(pass, password) == 0;
    }
    fclose(file);
    return found;
}

static const char *qualified(const char *user, const char *domain, char *buffer, size_t size)
{
    if (domain == NULL || domain[0] == '\0' || strcmp(domain, ".") == 0 || strchr(user, '\\') || strchr(user, '@'))
        return user;
    snprintf(buffer, size, "%s\\%s", domain, user);
    return buffer;
}

int LogonUserA(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
    char buffer[1024];
    (void)type;
    (void)provider;
    *token = 0;
    if (user == NULL || !(account_matches(user, password) || account_matches(qualified(user, domain, buffer, sizeof(buffer)), password))) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    *token = (intptr_t)getuid();
    return 1;
}

static char *utf8(const uint16_t *text)
{
    size_t length = 0;
    char *out;
    size_t o = 0;

    if (text == NULL)
        return NULL;
    while (text[length])
        length++;
    out = malloc(3 * length + 1);
    for (size_t i = 0; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = '\0';
    return out;
}

int LogonUserW(const uint16_t *user, const uint16_t *domain, const uint16_t *password, int type, int provider, intptr_t *token)
{
    char *u = utf8(user), *d = utf8(domain), *p = utf8(password);
    int result = LogonUserA(u, d, p, type, provider, token);
    int error = errno;
    free(u);
    free(d);
    free(p);
    errno = error;
    return result;
}

/* iphlpapi: TCP_TABLE_OWNER_PID_ALL from /proc/net/tcp, owners found through /proc/<pid>/fd. */

typedef struct {
    uint32_t state;
    uint32_t localAddr;
    uint32_t localPort;
    uint32_t remoteAddr;
    uint32_t remotePort;
    uint32_t owningPid;
} TCP_ROW;

typedef struct {
    TCP_ROW row;
    unsigned long inode;
} ENTRY;

static uint32_t owner_of(unsigned long inode)
{
    char wanted[64], path[1024], target[128];
    DIR *proc = opendir("/proc");
    struct dirent *p;
    uint32_t pid = 0;

    snprintf(wanted, sizeof(wanted), "socket:[%lu]", inode);
    while (pid == 0 && proc && (p = readdir(proc)) != NULL) {
        if (!isdigit((unsigned char)p->d_name[0]))
            continue;
        snprintf(path, sizeof(path), "/proc/%s/fd", p->d_name);
        DIR *fds = opendir(path);
        struct dirent *f;
        while (pid == 0 && fds && (f = readdir(fds)) != NULL) {
            snprintf(path, sizeof(path), "/proc/%s/fd/%s", p->d_name, f->d_name);
            ssize_t n = readlink(path, target, sizeof(target) - 1);
            if (n > 0) {
                target[n] = '\0';
                if (strcmp(target, wanted) == 0)
                    pid = (uint32_t)atoi(p->d_name);
            }
        }
        if (fds)
            closedir(fds);
    }
    if (proc)
        closedir(proc);
    return pid;
}

static int by_endpoints(const void *a, const void *b)
{
    const TCP_ROW *x = &((const ENTRY *)a)->row, *y = &((const ENTRY *)b)->row;
    uint32_t ax = ntohl(x->localAddr), ay = ntohl(y->localAddr);
    uint16_t px = ntohs((uint16_t)x->localPort), py = ntohs((uint16_t)y->localPort);
    uint32_t rx = ntohl(x->remoteAddr), ry = ntohl(y->remoteAddr);
    uint16_t qx = ntohs((uint16_t)x->remotePort), qy = ntohs((uint16_t)y->remotePort);
    if (ax != ay)
        return ax < ay ? -1 : 1;
    if (px != py)
        return px < py ? -1 : 1;
    if (rx != ry)
        return rx < ry ? -1 : 1;
    return qx < qy ? -1 : (qx > qy ? 1 : 0);
}

uint32_t GetExtendedTcpTable(void *table, uint32_t *size, int sorted, uint32_t family, int tableClass, uint32_t reserved)
{
    /* Linux states 1..11 in the order of /proc/net/tcp, as MIB_TCP_STATE values. */
    static const uint32_t states[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };
    ENTRY *entries = NULL;
    size_t count = 0, capacity = 0;
    char line[512];
    FILE *file;
    uint32_t needed;

    (void)reserved;
    if (size == NULL || family != AF_INET || tableClass != 5)
        return ERROR_INVALID_PARAMETER;
    file = fopen("/proc/net/tcp", "r");
    if (file != NULL) {
        fgets(line, sizeof(line), file);
        while (fgets(line, sizeof(line), file)) {
            unsigned int local, localPort, remote, remotePort, state;
            unsigned long inode;
            if (sscanf(line, " %*d: %8X:%4X %8X:%4X %2X %*X:%*X %*X:%*X %*X %*d %*d %lu",
                       &local, &localPort, &remote, &remotePort, &state, &inode) != 6)
                continue;
            if (count == capacity) {
                capacity = capacity ? 2 * capacity : 64;
                entries = realloc(entries, capacity * sizeof(ENTRY));
            }
            ENTRY *e = &entries[count++];
            e->row.state = state < 12 ? states[state] : 0;
            e->row.localAddr = local;
            e->row.localPort = htons((uint16_t)localPort);
            e->row.remoteAddr = remote;
            e->row.remotePort = htons((uint16_t)remotePort);
            e->inode = inode;
        }
        fclose(file);
    }
    needed = (uint32_t)(sizeof(uint32_t) + count * sizeof(TCP_ROW));
    if (table == NULL || *size < needed) {
        *size = needed;
        free(entries);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    for (size_t i = 0; i < count; i++)
        entries[i].row.owningPid = entries[i].inode ? owner_of(entries[i].inode) : 0;
    if (sorted)
        qsort(entries, count, sizeof(ENTRY), by_endpoints);
    *(uint32_t *)table = (uint32_t)count;
    for (size_t i = 0; i < count; i++)
        memcpy((char *)table + sizeof(uint32_t) + i * sizeof(TCP_ROW), &entries[i].row, sizeof(TCP_ROW));
    *size = needed;
    free(entries);
    return 0;
}
