/* Stand-in for the device's phone.dll: the call log, kept in calllog.txt in the device folder,
 * one call a line: "kind<TAB>start<TAB>end<TAB>number<TAB>name", kind 0 missed, 1 incoming,
 * 2 outgoing, times in seconds since 1970 (UTC). PhoneMakeCall logs an outgoing call. */
#include "device.h"

typedef struct { FILE *f; uint16_t *number, *name; } log_t;

static int64_t filetime(long long unix_seconds) { return (unix_seconds + 11644473600LL) * 10000000LL; }

int PhoneOpenCallLog(void **h)
{
    char p[1024];
    log_t *l = calloc(1, sizeof *l);
    l->f = fopen(device_path("calllog.txt", p, sizeof p), "r");
    *h = l;
    return 0;
}

/* CALLLOGENTRY with 8-byte pointers: cbSize@0, ftStartTime@4, ftEndTime@12, iom@20,
 * pszNumber@32, pszName@40, pszNameType@48, pszNote@56. */
int PhoneGetCallLogEntry(void *h, uint8_t *e)
{
    log_t *l = h;
    char line[1024];
    while (l && l->f && fgets(line, sizeof line, l->f)) {
        char *v[5];
        if (split(line, '\t', v, 5) < 4) continue;
        int64_t start = filetime(atoll(v[1])), end = filetime(atoll(v[2]));
        free(l->number); free(l->name);
        l->number = utf16(v[3]);
        l->name = utf16(v[4] ? v[4] : "");
        memcpy(e + 4, &start, 8);
        memcpy(e + 12, &end, 8);
        *(int32_t *)(e + 20) = atoi(v[0]);
        *(uint16_t **)(e + 32) = l->number;
        *(uint16_t **)(e + 40) = l->name;
        *(void **)(e + 48) = 0;
        *(void **)(e + 56) = 0;
        return 0;
    }
    return 1;
}

int PhoneCloseCallLog(void *h)
{
    log_t *l = h;
    if (!l) return 0;
    if (l->f) fclose(l->f);
    free(l->number); free(l->name); free(l);
    return 0;
}

/* PhoneMakeCallInfo: pszDestAddress (UTF-16) at offset 16. */
int PhoneMakeCall(uint8_t *info)
{
    char p[1024], number[256];
    utf8(*(uint16_t **)(info + 16), number, sizeof number);
    FILE *f = fopen(device_path("calllog.txt", p, sizeof p), "a");
    if (!f) return 1;
    fprintf(f, "2\t%lld\t%lld\t%s\t\n", (long long)time(0), (long long)time(0), number);
    fclose(f);
    return 0;
}
