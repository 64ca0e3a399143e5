/* Stand-in for the native WinSparkle update library that WinSparkle.cs P/Invokes: it keeps what it is told and,
 * on a check, reads the appcast at the feed URL (a local file or file:// URL) and records whether it offers a
 * version newer than the app's. It shows no UI and installs nothing. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char appcast_url[4096];
static char registry_path[1024];
static char app_version[128];
static int automatic_check = 1;
static int initialized = 0;
/* -1: not checked or the appcast could not be read, 0: no newer version, 1: a newer version is offered */
static int update_available = -1;
static char offered_version[128];

static void copy_utf16(char *dst, size_t size, const uint16_t *src)
{
    size_t i = 0;
    for (; src && src[i] && i + 1 < size; i++)
        dst[i] = (char)(src[i] < 128 ? src[i] : '?');
    dst[i] = 0;
}

/* Compares dotted versions part by part as numbers: <0, 0, >0. */
static int compare_versions(const char *a, const char *b)
{
    while (*a || *b) {
        long x = strtol(a, (char **)&a, 10), y = strtol(b, (char **)&b, 10);
        if (x != y)
            return x < y ? -1 : 1;
        if (*a == '.') a++;
        if (*b == '.') b++;
        if ((*a && (*a < '0' || *a > '9')) || (*b && (*b < '0' || *b > '9')))
            return strcmp(a, b);
    }
    return 0;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size_t read = fread(text, 1, size, f);
    fclose(f);
    text[read] = 0;
    return text;
}

/* Like the real library, which reads the host program's version resource when it is not told the version: the
 * host's ProductVersion setting in workspaces.dll.config beside this library. */
static void read_host_version(void)
{
    Dl_info info;
    char path[4096], *text, *p;
    if (!dladdr((void *)read_host_version, &info) || !info.dli_fname)
        return;
    snprintf(path, sizeof(path), "%s", info.dli_fname);
    p = strrchr(path, '/');
    snprintf(p ? p + 1 : path, sizeof(path) - (p ? (size_t)(p + 1 - path) : 0), "workspaces.dll.config");
    text = read_file(path);
    p = text ? strstr(text, "\"ProductVersion\"") : NULL;
    if (p && (p = strstr(p, "value=\"")) && strcspn(p + 7, "\"") < sizeof(app_version))
        snprintf(app_version, strcspn(p + 7, "\"") + 1, "%s", p + 7);
    free(text);
}

static void check(void)
{
    const char *path = strncmp(appcast_url, "file://", 7) == 0 ? appcast_url + 7 : appcast_url;
    char *text = read_file(path);
    update_available = -1;
    offered_version[0] = 0;
    if (!text)
        return;
    if (!app_version[0])
        read_host_version();
    for (char *p = strstr(text, "sparkle:version"); p; p = strstr(p + 1, "sparkle:version")) {
        char *start = p + strlen("sparkle:version");
        while (*start == '=' || *start == '"' || *start == '>' || *start == ' ')
            start++;
        size_t n = strcspn(start, "\"<");
        if (n > 0 && n < sizeof(offered_version)) {
            char version[128];
            memcpy(version, start, n);
            version[n] = 0;
            if (!offered_version[0] || compare_versions(version, offered_version) > 0)
                strcpy(offered_version, version);
        }
    }
    free(text);
    if (offered_version[0])
        update_available = app_version[0] && compare_versions(offered_version, app_version) > 0 ? 1 : 0;
}

void win_sparkle_init(void) { initialized = 1; if (automatic_check && appcast_url[0]) check(); }
void win_sparkle_cleanup(void) { initialized = 0; }
void win_sparkle_set_appcast_url(const char *url) { snprintf(appcast_url, sizeof(appcast_url), "%s", url ? url : ""); }
void win_sparkle_set_registry_path(const char *path) { snprintf(registry_path, sizeof(registry_path), "%s", path ? path : ""); }
void win_sparkle_set_automatic_check_for_updates(int state) { automatic_check = state; }
void win_sparkle_set_app_details(const uint16_t *company, const uint16_t *app, const uint16_t *version)
{
    (void)company; (void)app;
    copy_utf16(app_version, sizeof(app_version), version);
}
void win_sparkle_check_update_with_ui(void) { check(); }
void win_sparkle_check_update_without_ui(void) { check(); }

/* What the last check found, for the host to read back. */
int win_sparkle_stub_update_available(void) { return update_available; }
const char *win_sparkle_stub_offered_version(void) { return offered_version; }
