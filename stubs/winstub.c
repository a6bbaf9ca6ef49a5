/*
 * Stand-in for Windows calls that do not exist off Windows, mapped in by dllmap entries in
 * SyleTra.dll.config (advapi32.dll) and TelvoFen.exe.config (user32.dll) for non-Windows only.
 *
 * advapi32 event tracing: a table of named trace sessions. StartTraceW opens the log file named
 * in the properties block and hands out a handle, EnableTrace writes the provider, level and
 * on/off state into that file, FlushTraceW flushes it and StopTraceW closes it.
 *
 * user32 menus: each window gets one system menu whose items, check states and bitmaps are kept
 * as AppendMenuW, CheckMenuItem and SetMenuItemBitmaps set them.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_WMI_INSTANCE_NOT_FOUND 4201
#define MAX_ENTRIES 64

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* UTF-16 to UTF-8, with Windows path separators turned into '/'. */
static void narrow(const uint16_t *src, char *dst, size_t size)
{
    size_t n = 0;
    for (; src && *src && n + 4 < size; src++) {
        uint32_t c = *src;
        if (c == '\\') c = '/';
        if (c < 0x80) dst[n++] = (char)c;
        else if (c < 0x800) { dst[n++] = 0xC0 | (c >> 6); dst[n++] = 0x80 | (c & 0x3F); }
        else { dst[n++] = 0xE0 | (c >> 12); dst[n++] = 0x80 | ((c >> 6) & 0x3F); dst[n++] = 0x80 | (c & 0x3F); }
    }
    dst[n] = 0;
}

/* ---- advapi32: event tracing ---- */

#define LOG_FILE_NAME_OFFSET 112

struct session { uint64_t handle; char name[256]; FILE *file; };
static struct session sessions[MAX_ENTRIES];
static uint64_t next_handle = 1;

static struct session *find_session(uint64_t handle, const uint16_t *name)
{
    char narrowed[256];
    narrow(name, narrowed, sizeof narrowed);
    for (int i = 0; i < MAX_ENTRIES; i++) {
        if (!sessions[i].handle) continue;
        if (handle ? sessions[i].handle == handle : (name && !strcmp(sessions[i].name, narrowed)))
            return &sessions[i];
    }
    return NULL;
}

uint32_t StartTraceW(uint64_t *handle, const uint16_t *name, uint8_t *props)
{
    uint32_t status = ERROR_INVALID_PARAMETER;
    char path[4096];
    *handle = 0;
    pthread_mutex_lock(&lock);
    if (find_session(0, name)) {
        status = ERROR_ALREADY_EXISTS;
    } else {
        for (int i = 0; i < MAX_ENTRIES; i++) {
            if (sessions[i].handle) continue;
            uint32_t offset;
            memcpy(&offset, props + LOG_FILE_NAME_OFFSET, sizeof offset);
            narrow((const uint16_t *)(props + offset), path, sizeof path);
            FILE *file = fopen(path, "w");
            if (!file) break;
            narrow(name, sessions[i].name, sizeof sessions[i].name);
            sessions[i].file = file;
            sessions[i].handle = *handle = next_handle++;
            status = 0;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t EnableTrace(uint32_t enable, uint32_t flags, uint32_t level, const uint8_t *guid, uint64_t handle)
{
    uint32_t status = ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    struct session *s = handle ? find_session(handle, NULL) : NULL;
    if (s) {
        fprintf(s->file, "provider {%02X%02X%02X%02X-%02X%02X-%02X%02X-%02X%02X-%02X%02X%02X%02X%02X%02X} flags %u level %u %s\n",
                guid[3], guid[2], guid[1], guid[0], guid[5], guid[4], guid[7], guid[6],
                guid[8], guid[9], guid[10], guid[11], guid[12], guid[13], guid[14], guid[15],
                flags, level, enable ? "enabled" : "disabled");
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t FlushTraceW(uint64_t handle, const uint16_t *name, void *props)
{
    pthread_mutex_lock(&lock);
    struct session *s = find_session(handle, name);
    if (s) fflush(s->file);
    pthread_mutex_unlock(&lock);
    return s ? 0 : ERROR_WMI_INSTANCE_NOT_FOUND;
}

uint32_t StopTraceW(uint64_t handle, const uint16_t *name, void *props)
{
    pthread_mutex_lock(&lock);
    struct session *s = find_session(handle, name);
    if (s) {
        fclose(s->file);
        memset(s, 0, sizeof *s);
    }
    pthread_mutex_unlock(&lock);
    return s ? 0 : ERROR_WMI_INSTANCE_NOT_FOUND;
}

/* ---- user32: system menus ---- */

#define MF_CHECKED 0x8
#define MF_BYPOSITION 0x400
#define MAX_ITEMS 64

struct item { uintptr_t id; uint32_t flags; char text[256]; uintptr_t unchecked_bitmap, checked_bitmap; };
struct menu { uintptr_t window; int count; struct item items[MAX_ITEMS]; };
static struct menu menus[MAX_ENTRIES];

static struct item *find_item(struct menu *menu, uint32_t position, uint32_t flags)
{
    if (!menu) return NULL;
    if (flags & MF_BYPOSITION) return position < (uint32_t)menu->count ? &menu->items[position] : NULL;
    for (int i = 0; i < menu->count; i++)
        if (menu->items[i].id == position) return &menu->items[i];
    return NULL;
}

/* The window's one menu; bRevert empties it and, as on Windows, returns NULL. */
struct menu *GetSystemMenu(uintptr_t window, int32_t revert)
{
    struct menu *found = NULL, *free_slot = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_ENTRIES && !found; i++) {
        if (menus[i].window == window) found = &menus[i];
        else if (!menus[i].window && !free_slot) free_slot = &menus[i];
    }
    if (!found && free_slot) {
        found = free_slot;
        found->window = window;
    }
    if (found && revert) {
        found->count = 0;
        found = NULL;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

int32_t AppendMenuW(struct menu *menu, uint32_t flags, uintptr_t id, const uint16_t *text)
{
    int32_t appended = 0;
    pthread_mutex_lock(&lock);
    if (menu && menu->count < MAX_ITEMS) {
        struct item *item = &menu->items[menu->count++];
        memset(item, 0, sizeof *item);
        item->id = id;
        item->flags = flags;
        narrow(text, item->text, sizeof item->text);
        appended = 1;
    }
    pthread_mutex_unlock(&lock);
    return appended;
}

/* Returns the previous check state, or -1 when there is no such item. */
int32_t CheckMenuItem(struct menu *menu, uint32_t position, uint32_t flags)
{
    int32_t previous = -1;
    pthread_mutex_lock(&lock);
    struct item *item = find_item(menu, position, flags);
    if (item) {
        previous = item->flags & MF_CHECKED;
        item->flags = (item->flags & ~MF_CHECKED) | (flags & MF_CHECKED);
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

int32_t SetMenuItemBitmaps(struct menu *menu, uint32_t position, uint32_t flags, uintptr_t unchecked_bitmap, uintptr_t checked_bitmap)
{
    pthread_mutex_lock(&lock);
    struct item *item = find_item(menu, position, flags);
    if (item) {
        item->unchecked_bitmap = unchecked_bitmap;
        item->checked_bitmap = checked_bitmap;
    }
    pthread_mutex_unlock(&lock);
    return item != NULL;
}
