/* Stand-in for AsWoWDLL.dll, the Realtek wake-on-WAN driver library that LanvaBex calls
 * (LanvaBex/src/CRtkWoWFunc.cs); no Realtek adapter or driver is on this machine.
 * Settings (environment, re-read on every Init / FindWoWAdapter / GetWoWNiCList / GetManufacturer):
 *   ASWOW_ADAPTERS  the Realtek adapters present, "name|hardware id|guid" entries separated by ';'
 *                   (unset or empty: no adapter)
 *   ASWOW_RECORD    file to which each instruction the driver gets is appended as one line:
 *                   init, destroy, enable, disable, allow <ids>, disallow <ids>, register <url>,
 *                   offload, sleep hibernate|standby
 * Answers follow from that state: init needs an adapter, enable needs init, offload needs enable and
 * allowed adapters, register needs enable and an http(s) url, sleep wakes up as armed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define MAXNIC 16

typedef struct { uint16_t AdapterName[260]; uint16_t HardwareID[260]; uint16_t GUID[260]; int iNiCType; } NiCInfo;

enum { WoW_OK = 0, WoW_FAIL = -1 };
enum { Return_OK = 0, CONET_SERVER_FIAL = -1, UNEXPECT_ERROR = 999 };
enum { WoW_OTHERS = 0, WoW_WAKEUP = 1, WoW_TIMEOUT = 2 };

static NiCInfo nics[MAXNIC];
static int nicCount, inited, enabled, allowed, offloaded, registered;

static void to16(uint16_t *d, const char *s, size_t n)
{
    size_t i = 0, k = 0;
    while (i < n && k < 258) {
        unsigned c = (unsigned char)s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && i < n) c = (c << 6) | (s[i++] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; d[k++] = 0xD800 | (c >> 10); c = 0xDC00 | (c & 0x3FF); }
        d[k++] = c;
    }
    d[k] = 0;
}

static void put8(FILE *f, const uint16_t *s)
{
    if (!s) { fputs("(null)", f); return; }
    for (; *s; s++) {
        unsigned c = *s;
        int n;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        n = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        fputc(n ? ((0xFF00 >> (n + 1)) & 0xFF) | (c >> 6 * n) : c, f);
        while (n--) fputc(0x80 | ((c >> 6 * n) & 0x3F), f);
    }
}

static int same16(const uint16_t *a, const uint16_t *b)
{
    while (*a && *a == *b) { a++; b++; }
    return *a == *b;
}

static void load(void)
{
    const char *s = getenv("ASWOW_ADAPTERS");
    char buf[1024];
    memset(nics, 0, sizeof nics);
    nicCount = 0;
    while (s && *s && nicCount < MAXNIC) {
        size_t len = strcspn(s, ";");
        if (len > 0 && len < sizeof buf) {
            NiCInfo *nic = &nics[nicCount++];
            uint16_t *field[3] = { nic->AdapterName, nic->HardwareID, nic->GUID };
            char *p = buf;
            int f;
            memcpy(buf, s, len);
            buf[len] = 0;
            for (f = 0; f < 3; f++) {
                size_t k = strcspn(p, "|");
                to16(field[f], p, k);
                p += k;
                if (*p) p++;
            }
            nic->iNiCType = 1; /* REALTEK */
        }
        s += len;
        if (*s) s++;
    }
}

static FILE *record(const char *what)
{
    const char *path = getenv("ASWOW_RECORD");
    FILE *f = path && *path ? fopen(path, "a") : NULL;
    if (f) fputs(what, f);
    return f;
}

static void note(const char *what)
{
    FILE *f = record(what);
    if (f) { fputc('\n', f); fclose(f); }
}

int BriveriaWoWInit(void)
{
    note("init");
    load();
    inited = nicCount > 0;
    return inited;
}

void BriveriaWoWDestroy(void)
{
    note("destroy");
    inited = enabled = allowed = offloaded = registered = 0;
}

int EnableBriveriaWoW(void)
{
    note("enable");
    enabled = inited;
    return enabled ? WoW_OK : WoW_FAIL;
}

int DisableBriveriaWoW(void)
{
    int was = enabled;
    note("disable");
    enabled = allowed = offloaded = registered = 0;
    return was ? WoW_OK : WoW_FAIL;
}

int BriveriaWoWGetManufacturer(void)
{
    load();
    return nicCount > 0;
}

int BriveriaWoWFindWoWAdapter(void)
{
    load();
    return nicCount > 0;
}

int BriveriaWoWGetWoWNiCList(NiCInfo **arrayPtr, int *size)
{
    load();
    *arrayPtr = nics;
    *size = nicCount;
    return nicCount > 0;
}

/* Each id must name a listed adapter's hardware id; allowing counts only when all of them do. */
int BriveriaWoWIsAllowWowbyNIC(uint16_t **arrayDeviceID, int deviceNumbers, int bIsEnable)
{
    FILE *f = record(bIsEnable ? "allow " : "disallow ");
    int ok = deviceNumbers > 0 && arrayDeviceID != NULL, i, j;
    for (i = 0; i < deviceNumbers && arrayDeviceID; i++) {
        int found = 0;
        if (f) { if (i) fputc(';', f); put8(f, arrayDeviceID[i]); }
        for (j = 0; j < nicCount && arrayDeviceID[i]; j++)
            found |= same16(arrayDeviceID[i], nics[j].HardwareID);
        ok &= found;
    }
    if (f) { fputc('\n', f); fclose(f); }
    allowed = bIsEnable && ok && enabled;
    return ok;
}

int BriveriaWoWRegistWoWServer(uint16_t *strURL)
{
    static const uint16_t http[] = { 'h', 't', 't', 'p', 0 };
    FILE *f = record("register ");
    int i = 0;
    if (f) { put8(f, strURL); fputc('\n', f); fclose(f); }
    while (strURL && http[i] && strURL[i] == http[i]) i++;
    if (!strURL || http[i])
        return CONET_SERVER_FIAL;
    if (!enabled)
        return UNEXPECT_ERROR;
    registered = 1;
    return Return_OK;
}

int BriveriaWoWOffloadToNIC(void)
{
    note("offload");
    offloaded = enabled && allowed;
    return offloaded ? WoW_OK : WoW_FAIL;
}

/* The machine does not really sleep: the call returns at once as the wake-up would be reported. */
int ToSleep(int bIsHibernate)
{
    note(bIsHibernate ? "sleep hibernate" : "sleep standby");
    if (!offloaded)
        return WoW_OTHERS;
    return registered ? WoW_WAKEUP : WoW_TIMEOUT;
}
