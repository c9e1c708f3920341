/* Shared helpers of the native device stand-ins (libcoredll, libaygshell, libphone, libAMessaging). */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <dlfcn.h>
#include <libgen.h>

/* The device folder: INFINITY_DEVICE, else "device" beside the library. */
static const char *device_path(const char *file, char *buf, size_t len)
{
    const char *env = getenv("INFINITY_DEVICE");
    if (env) { snprintf(buf, len, "%s/%s", env, file); return buf; }
    Dl_info info;
    char dir[1024] = ".";
    if (dladdr((void *)device_path, &info) && info.dli_fname) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        dirname(dir);
    }
    snprintf(buf, len, "%s/device/%s", dir, file);
    return buf;
}

/* UTF-8 to a new UTF-16 string (characters of the basic plane). */
static __attribute__((unused)) uint16_t *utf16(const char *s)
{
    size_t n = strlen(s), o = 0;
    uint16_t *w = calloc(n + 1, 2);
    for (size_t i = 0; i < n;) {
        unsigned char c = s[i];
        if (c < 0x80) { w[o++] = c; i++; }
        else if ((c & 0xE0) == 0xC0 && i + 1 < n) { w[o++] = ((c & 0x1F) << 6) | (s[i + 1] & 0x3F); i += 2; }
        else if (i + 2 < n) { w[o++] = ((c & 0x0F) << 12) | ((s[i + 1] & 0x3F) << 6) | (s[i + 2] & 0x3F); i += 3 + ((c & 0xF0) == 0xF0); }
        else i++;
    }
    return w;
}

/* UTF-16 to UTF-8 into buf. */
static __attribute__((unused)) void utf8(const uint16_t *w, char *buf, size_t len)
{
    size_t o = 0;
    for (; w && *w && o + 4 < len; w++) {
        if (*w < 0x80) buf[o++] = *w;
        else if (*w < 0x800) { buf[o++] = 0xC0 | (*w >> 6); buf[o++] = 0x80 | (*w & 0x3F); }
        else { buf[o++] = 0xE0 | (*w >> 12); buf[o++] = 0x80 | ((*w >> 6) & 0x3F); buf[o++] = 0x80 | (*w & 0x3F); }
    }
    buf[o] = 0;
}

/* Splits a line at sep into at most max fields, in place; returns the count. */
static __attribute__((unused)) int split(char *line, char sep, char **f, int max)
{
    int n = 0;
    line[strcspn(line, "\r\n")] = 0;
    f[n++] = line;
    for (char *p = line; *p && n < max; p++)
        if (*p == sep) { *p = 0; f[n++] = p + 1; }
    return n;
}

/* Rewrites a file of the device folder without the lines that drop(fields, count, ctx) picks; it
 * sees each line split at tabs into at most four fields. */
static __attribute__((unused)) void remove_lines(const char *file, int (*drop)(char **, int, void *), void *ctx)
{
    char p[1024], tmp[1100], line[2048], copy[2048];
    device_path(file, p, sizeof p);
    snprintf(tmp, sizeof tmp, "%s.tmp", p);
    FILE *in = fopen(p, "r"), *out = in ? fopen(tmp, "w") : 0;
    while (out && fgets(line, sizeof line, in)) {
        char *v[4];
        strcpy(copy, line);
        if (!drop(v, split(copy, '\t', v, 4), ctx)) fputs(line, out);
    }
    if (in) fclose(in);
    if (out) { fclose(out); rename(tmp, p); }
}
