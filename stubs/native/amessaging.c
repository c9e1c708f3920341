/* Stand-in for the device's AMessaging.dll: DoSendMessage puts the message into the SMS store's
 * Sent Items (sms/sent.txt in the device folder, read and watched by the cemapi stand-in). */
#include "device.h"
#include <sys/stat.h>
#include <sys/time.h>

int DoSendMessage(const char *from, const char *to, const char *text)
{
    char dir[1024], p[1100];
    struct timeval tv;
    device_path("sms", dir, sizeof dir);
    mkdir(dir, 0755);
    snprintf(p, sizeof p, "%s/sent.txt", dir);
    FILE *f = fopen(p, "a");
    if (!f) return 0;
    gettimeofday(&tv, 0);
    fprintf(f, "s%ld%06ld\t%u\t%ld\t%s\t\t", (long)tv.tv_sec, (long)tv.tv_usec, 0x21u, (long)tv.tv_sec, to);
    for (; *text; text++)
        if (*text == '\\') fputs("\\\\", f);
        else if (*text == '\n') fputs("\\n", f);
        else if (*text == '\t') fputs("\\t", f);
        else if (*text != '\r') fputc(*text, f);
    fputc('\n', f);
    fclose(f);
    return 1;
}
