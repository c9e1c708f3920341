/* Stand-in for the device's coredll.dll: windows, drawing, power, memory, sound volume, the
 * keyboard hook and the special folders, as far as Infinity calls them. What needs Mono's own
 * state (drawing into an HDC, Mono's forms) goes to handlers the managed stand-in registers.
 * Other programs' windows are simulated from windows.txt in the device folder, power from
 * power.txt; a power-button press is SIGUSR1 or Device_PowerButton(). */
#include "device.h"
#include <pthread.h>
#include <signal.h>
#include <sys/stat.h>

typedef int (*bitblt_fn)(void *, int, int, int, int, void *, int, int, uint32_t);
typedef intptr_t (*window_fn)(int op, void *hwnd, int arg, char *buf, int len);
typedef int (*hook_fn)(int, intptr_t, intptr_t);

static bitblt_fn bitblt;
static window_fn window;
static hook_fn hook;
static void *fg;

void CoreDll_SetBitBltHandler(bitblt_fn f) { bitblt = f; }
void CoreDll_SetWindowHandler(window_fn f) { window = f; }

int BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, uint32_t rop)
{
    return bitblt ? bitblt(dst, x, y, w, h, src, sx, sy, rop) : 0;
}

/* Simulated windows of other programs: "title<TAB>program path<TAB>1 if it closes on OK". */
#define SIM_BASE 0x7000
#define SIM_MAX 32
static struct { char title[128], path[256]; int ok, closed, minimized; } sims[SIM_MAX];
static int nsims;
static struct timespec sims_stamp;

static void load_sims(void)
{
    char p[1024], line[512];
    struct stat st;
    if (stat(device_path("windows.txt", p, sizeof p), &st) != 0) { nsims = 0; return; }
    if (st.st_mtim.tv_sec == sims_stamp.tv_sec && st.st_mtim.tv_nsec == sims_stamp.tv_nsec && nsims) return;
    sims_stamp = st.st_mtim;
    FILE *f = fopen(p, "r");
    nsims = 0;
    while (f && nsims < SIM_MAX && fgets(line, sizeof line, f)) {
        char *v[3];
        if (split(line, '\t', v, 3) < 2 || !*v[0]) continue;
        snprintf(sims[nsims].title, 128, "%s", v[0]);
        snprintf(sims[nsims].path, 256, "%s", v[1]);
        sims[nsims].ok = v[2] && atoi(v[2]);
        sims[nsims].closed = sims[nsims].minimized = 0;
        nsims++;
    }
    if (f) fclose(f);
}

static int sim(void *h)
{
    intptr_t i = (intptr_t)h - SIM_BASE;
    return i >= 0 && i < nsims && !sims[i].closed ? (int)i : -1;
}

void *GetForegroundWindow(void)
{
    if (fg && sim(fg) < 0 && (intptr_t)fg >= SIM_BASE && (intptr_t)fg < SIM_BASE + SIM_MAX) fg = 0;
    return fg ? fg : window ? (void *)window(4, 0, 0, 0, 0) : 0;
}

int SetForegroundWindow(void *h)
{
    int i = sim(h);
    if (i >= 0) sims[i].minimized = 0;
    else if (window) window(2, h, 0, 0, 0);
    fg = h;
    return 1;
}

int ShowWindow(void *h, int cmd)
{
    int i = sim(h);
    if (i < 0 && cmd == 0 && fg == h) fg = 0;   /* the window behind a hidden one comes to the front */
    if (i < 0) return window ? (int)window(1, h, cmd, 0, 0) : 1;
    sims[i].minimized = cmd == 6 || cmd == 0;
    if (sims[i].minimized && fg == h) fg = 0;
    return 1;
}

/* The first line of windows.txt for the closed window *ctx; then *ctx is -1. */
static int closed_line(char **v, int n, void *ctx)
{
    int *i = ctx;
    if (*i < 0 || n < 2 || strcmp(v[0], sims[*i].title) || strcmp(v[1], sims[*i].path)) return 0;
    *i = -1;
    return 1;
}

/* WM_CLOSE: the window is gone, so windows.txt no longer lists it. */
int PostMessage(void *h, unsigned msg, intptr_t w, intptr_t l)
{
    int i = sim(h);
    if (i < 0 || msg != 0x10) return 1;
    sims[i].closed = 1;
    if (fg == h) fg = 0;
    remove_lines("windows.txt", closed_line, &i);
    return 1;
}

int EnumWindows(int (*cb)(void *, intptr_t), intptr_t l)
{
    load_sims();
    for (int i = 0; i < nsims; i++)
        if (!sims[i].closed && !cb((void *)(intptr_t)(SIM_BASE + i), l)) break;
    return 1;
}

int IsWindowVisible(void *h) { return sim(h) >= 0 || (window && window(5, h, 0, 0, 0)); }
int SetWindowLong(void *h, int idx, uint32_t v) { return 0; }
int GetWindowLong(void *h, int idx) { int i = sim(h); return i >= 0 && idx == -20 && sims[i].ok ? (int)0x80000000 : 0; }
void *FindWindow(const char *cls, const char *title) { return 0; }

int GetWindowText(void *h, char *buf, int max)
{
    int i = sim(h);
    if (max <= 0) return 0;
    buf[0] = 0;
    if (i >= 0) snprintf(buf, max, "%s", sims[i].title);
    else if (window) window(3, h, 0, buf, max);
    return (int)strlen(buf);
}

int GetWindowTextLength(void *h)
{
    char b[512];
    return GetWindowText(h, b, sizeof b);
}

int GetWindowModuleFileName(void *h, char *buf, int max)
{
    int i = sim(h);
    if (max <= 0) return 0;
    snprintf(buf, max, "%s", i >= 0 ? sims[i].path : "");
    return (int)strlen(buf);
}

/* Power status: power.txt holds "<battery percent> <1 when on mains>". */
uint32_t GetSystemPowerStatusEx2(uint8_t *p, int len, int update)
{
    char path[1024];
    int percent = 100, ac = 1;
    FILE *f = fopen(device_path("power.txt", path, sizeof path), "r");
    if (f) { if (fscanf(f, "%d %d", &percent, &ac) < 1) percent = 100; fclose(f); }
    memset(p, 0, len);
    p[0] = ac ? 1 : 0;
    p[2] = percent;
    return len;
}

void GlobalMemoryStatus(uint32_t *m)
{
    unsigned long total = 0, avail = 0;
    char line[256];
    FILE *f = fopen("/proc/meminfo", "r");
    while (f && fgets(line, sizeof line, f)) {
        sscanf(line, "MemTotal: %lu", &total);
        sscanf(line, "MemAvailable: %lu", &avail);
    }
    if (f) fclose(f);
    m[0] = 32;
    m[1] = total ? (uint32_t)(100 - avail * 100 / total) : 0;
    m[2] = (uint32_t)total;   /* kilobytes, so that 32 bits hold it */
    m[3] = (uint32_t)avail;
}

/* The wave volume is kept in volume.txt, so that it lasts from one start to the next, as the
 * device keeps its level. */
uint32_t waveOutGetVolume(void *dev, uint32_t *v)
{
    char p[1024];
    FILE *f = fopen(device_path("volume.txt", p, sizeof p), "r");
    *v = 0x99999999;
    if (f) { fscanf(f, "%u", v); fclose(f); }
    return 0;
}

uint32_t waveOutSetVolume(void *dev, uint32_t v)
{
    char p[1024];
    mkdir(device_path("", p, sizeof p), 0755);
    FILE *f = fopen(device_path("volume.txt", p, sizeof p), "w");
    if (f) { fprintf(f, "%u\n", v); fclose(f); }
    return 0;
}

uint32_t waveOutClose(void *dev) { return 0; }
void AudioUpdateFromRegistry(void) {}
void keybd_event(uint8_t vk, uint8_t scan, int flags, int extra) {}
int ExtractIconEx(const char *file, int idx, void **large, void **small, uint32_t n) { return 0; }
int DestroyIcon(void *h) { return 1; }

/* CSIDL_PROGRAMS (2) is the Programs folder of the device folder. */
int SHGetSpecialFolderPath(void *h, char *buf, int csidl, int create)
{
    char p[1024];
    if (csidl != 2) return 0;
    device_path("Programs", p, sizeof p);
    mkdir(p, 0755);
    snprintf(buf, 255, "%s", p);
    return 1;
}

/* The low-level keyboard hook: Device_KeyPress feeds one key to it. */
int AllKeys(int on) { return 1; }
void *GetModuleHandle(const char *m) { return (void *)1; }
int SetWindowsHookEx(int type, hook_fn proc, void *mod, int tid) { hook = proc; return 1; }
int CallNextHookEx(void *proc, int code, intptr_t w, intptr_t l) { return 0; }
int UnhookWindowsHookEx(int h) { hook = 0; return 1; }

int Device_KeyPress(int vk, int down)
{
    struct { int32_t vk, scan, flags, time; intptr_t extra; } kb = { vk, 0, down ? 0 : 0x80, (int32_t)time(0), 0 };
    return hook ? hook(0, down ? 0x100 : 0x101, (intptr_t)&kb) : 0;
}

/* Power notifications through a message queue; each press of the power button switches the
 * device off or back on. */
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static int pending, device_off;
static volatile sig_atomic_t signalled;

void Device_PowerButton(void)
{
    pthread_mutex_lock(&mu);
    pending++;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
}

static void on_signal(int s) { signalled = 1; }

void *CreateMsgQueue(const char *name, void *opts) { return (void *)2; }
int CloseMsgQueue(void *q) { return 1; }

void *RequestPowerNotifications(void *q, uint32_t flags)
{
    signal(SIGUSR1, on_signal);
    return (void *)3;
}

int StopPowerNotifications(void *h) { return 1; }

/* Waits up to timeout ms for a power message: POWER_BROADCAST { Message, Flags, Length, name }. */
int ReadMsgQueue(void *q, uint32_t *buf, uint32_t size, uint32_t *read, uint32_t timeout, uint32_t *flags)
{
    pthread_mutex_lock(&mu);
    for (uint32_t waited = 0; !pending && !signalled && waited < timeout; waited += 100) {
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        ts.tv_nsec += 100000000L;
        if (ts.tv_nsec >= 1000000000L) { ts.tv_sec++; ts.tv_nsec -= 1000000000L; }
        pthread_cond_timedwait(&cv, &mu, &ts);
    }
    int got = pending || signalled;
    if (got) {
        if (pending) pending--; else signalled = 0;
        device_off = !device_off;
        buf[0] = 0x1;                                      /* PBT_TRANSITION */
        buf[1] = device_off ? 0x00200000 : 0x00010000;     /* POWER_STATE_SUSPEND or _ON */
        buf[2] = 0;
        *read = 16;
        if (flags) *flags = 0;
    }
    pthread_mutex_unlock(&mu);
    return got;
}
