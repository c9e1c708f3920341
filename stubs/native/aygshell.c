/* Stand-in for the device's aygshell.dll: sound profiles and pending notifications. The
 * notifications' data lives in notifications.txt in the device folder, one a line:
 * "{clsid}<TAB>id<TAB>title<TAB>html". The registry keys under
 * HKLM\System\State\Shell\Notifications are written by whoever raises one. */
#include "device.h"
#include <ctype.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

uint32_t SndSetSound(int evt, void *info, int suppress) { return 1; }

static void guid_text(const GUID *g, char *s)
{
    sprintf(s, "{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}", g->d1, g->d2, g->d3,
        g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6], g->d4[7]);
}

static int same(const char *a, const char *b)
{
    for (; *a && *b; a++, b++) if (tolower(*a) != tolower(*b)) return 0;
    return *a == *b;
}

/* Each pending notification's title and html, kept until it is removed: the shell reads them
 * after it has asked for the other notifications. */
#define NOTES 64
static struct { char key[64]; uint16_t *title, *html; } notes[NOTES];

static int note(const char *g, uint32_t id)
{
    char key[64];
    int slot = -1;
    snprintf(key, sizeof key, "%s%u", g, id);
    for (int i = 0; i < NOTES; i++) {
        if (!strcmp(notes[i].key, key)) return i;
        if (slot < 0 && !notes[i].key[0]) slot = i;
    }
    if (slot >= 0) strcpy(notes[slot].key, key);
    return slot;
}

int SHNotificationGetData(const GUID *clsid, uint32_t id, uint8_t *d)
{
    char p[1024], line[2048], g[40];
    int found = -1;
    guid_text(clsid, g);
    FILE *f = fopen(device_path("notifications.txt", p, sizeof p), "r");
    while (f && found && fgets(line, sizeof line, f)) {
        char *v[4];
        int n;
        if (split(line, '\t', v, 4) < 4 || !same(v[0], g) || (uint32_t)atol(v[1]) != id || (n = note(g, id)) < 0) continue;
        if (!notes[n].title) { notes[n].title = utf16(v[2]); notes[n].html = utf16(v[3]); }
        *(uint32_t *)(d + 4) = id;
        memcpy(d + 28, clsid, 16);
        *(uint16_t **)(d + 56) = notes[n].html;
        *(uint16_t **)(d + 64) = notes[n].title;
        found = 0;
    }
    if (f) fclose(f);
    return found;
}

int SHNotificationUpdate(uint32_t mask, void *d) { return 0; }

struct removed { char g[40]; uint32_t id; };

static int removed_line(char **v, int n, void *ctx)
{
    struct removed *r = ctx;
    return n >= 2 && same(v[0], r->g) && (uint32_t)atol(v[1]) == r->id;
}

int SHNotificationRemove(const GUID *clsid, uint32_t id)
{
    struct removed r;
    guid_text(clsid, r.g);
    r.id = id;
    int n = note(r.g, id);
    if (n >= 0) { free(notes[n].title); free(notes[n].html); memset(&notes[n], 0, sizeof notes[n]); }
    remove_lines("notifications.txt", removed_line, &r);
    return 0;
}
