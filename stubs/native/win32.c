/* Stand-in for the Windows kernel32 / user32 / WinMM calls the programs make (no Windows here):
 * GetPrivateProfileString / WritePrivateProfileString read and write a real INI file;
 * GetModuleHandle / FreeLibrary find and release a loaded library; GetSystemMenu / EnableMenuItem
 * keep the window-menu item states; PlaySound has no sound device and answers whether the sound
 * exists. Reached through <dllmap> (kernel32, user32, WinMM -> libwin32.so). Windows paths
 * (backslashes) are taken as Unix paths with slashes. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static char *unix_path(const char *p)
{
    char *s = strdup(p), *c;
    for (c = s; *c; c++) if (*c == '\\') *c = '/';
    return s;
}

static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t') s++;
    e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

/* Is this line "[section]"? */
static int is_section(const char *line, const char *section)
{
    char buf[1024], *t;
    snprintf(buf, sizeof buf, "%s", line);
    t = trim(buf);
    if (*t != '[') return 0;
    if (section == NULL) return 1;
    t++;
    if (strchr(t, ']')) *strchr(t, ']') = 0;
    return strcasecmp(trim(t), section) == 0;
}

/* Is this line "key=..."? Then *val points at the value in line. */
static int is_key(char *line, const char *key, char **val)
{
    char buf[1024], *eq = strchr(line, '=');
    if (!eq || (size_t)(eq - line) >= sizeof buf) return 0;
    memcpy(buf, line, eq - line);
    buf[eq - line] = 0;
    if (strcasecmp(trim(buf), key) != 0) return 0;
    *val = eq + 1;
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char *path = unix_path(file), line[1024], *val;
    FILE *f = fopen(path, "r");
    int in = 0, found = 0;
    free(path);
    if (size <= 0) return 0;
    ret[0] = 0;
    if (f) {
        while (!found && fgets(line, sizeof line, f)) {
            if (is_section(line, NULL)) in = is_section(line, section);
            else if (in && is_key(line, key, &val)) {
                snprintf(ret, size, "%s", trim(val));
                found = 1;
            }
        }
        fclose(f);
    }
    if (!found) snprintf(ret, size, "%s", def ? def : "");
    return (int)strlen(ret);
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char *path = unix_path(file), line[1024], *old, *tmp;
    FILE *in = fopen(path, "r"), *out;
    int insec = 0, done = 0;
    if (asprintf(&tmp, "%s.tmp", path) < 0 || !(out = fopen(tmp, "w"))) { free(path); return 0; }
    while (in && fgets(line, sizeof line, in)) {
        if (is_section(line, NULL)) {
            if (insec && !done && key && val) { fprintf(out, "%s=%s\r\n", key, val); done = 1; }
            insec = is_section(line, section);
            if (insec && !key) continue;                 /* key NULL: drop the section */
        } else if (insec && (!key || is_key(line, key, &old))) {
            if (key && val && !done) fprintf(out, "%.*s=%s\r\n", (int)(old - 1 - line), line, val);
            done = 1;                                    /* val NULL: drop the key */
            continue;
        }
        fputs(line, out);
    }
    if (!done && key && val) {
        if (!insec) fprintf(out, "[%s]\r\n", section);
        fprintf(out, "%s=%s\r\n", key, val);
    }
    if (in) fclose(in);
    fclose(out);
    done = rename(tmp, path) == 0;
    free(tmp);
    free(path);
    return done;
}

/* "x.dll" is loaded here as "libx.so" (the dllmap convention): find it among the loaded objects. */
struct find { char want[256]; const char *path; };

static int find_loaded(struct dl_phdr_info *info, size_t n, void *data)
{
    struct find *f = data;
    const char *base = strrchr(info->dlpi_name, '/');
    base = base ? base + 1 : info->dlpi_name;
    if (strcasecmp(base, f->want) == 0) { f->path = info->dlpi_name; return 1; }
    return 0;
}

void *GetModuleHandle(const char *name)
{
    struct find f = { "", NULL };
    char stem[200], *dot;
    if (name == NULL) return dlopen(NULL, RTLD_LAZY);
    snprintf(stem, sizeof stem, "%s", strrchr(name, '\\') ? strrchr(name, '\\') + 1 : name);
    if ((dot = strrchr(stem, '.')) && strcasecmp(dot, ".dll") == 0) *dot = 0;
    snprintf(f.want, sizeof f.want, "lib%s.so", stem);
    dl_iterate_phdr(find_loaded, &f);
    return f.path ? dlopen(f.path, RTLD_LAZY | RTLD_NOLOAD) : NULL;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

/* The window menu of a window is named by the window; item states are kept per menu and item. */
static struct { intptr_t menu; unsigned id, state; } items[64];

void *GetSystemMenu(void *hwnd, int revert)
{
    int i;
    if (revert)
        for (i = 0; i < 64; i++) if (items[i].menu == (intptr_t)hwnd) items[i].menu = 0;
    return revert ? NULL : hwnd;
}

int EnableMenuItem(void *menu, unsigned id, unsigned enable)
{
    int i, free_slot = -1;
    unsigned prev;
    if (menu == NULL) return -1;
    for (i = 0; i < 64; i++) {
        if (items[i].menu == (intptr_t)menu && items[i].id == id) break;
        if (items[i].menu == 0 && free_slot < 0) free_slot = i;
    }
    if (i == 64) {
        if (free_slot < 0) return -1;
        i = free_slot;
        items[i].menu = (intptr_t)menu;
        items[i].id = id;
        items[i].state = 0;                              /* MF_ENABLED */
    }
    prev = items[i].state;
    items[i].state = enable & 3;                         /* MF_GRAYED | MF_DISABLED */
    return (int)prev;
}

int PlaySound(const char *sound, void *module, int flags)
{
    char *path;
    int ok;
    if (sound == NULL) return 1;                         /* stop: nothing is playing */
    path = unix_path(sound);
    ok = access(path, R_OK) == 0;
    free(path);
    return ok;
}
