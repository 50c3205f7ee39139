/* Stand-in for the native skin engine (a renderer, not rebuilt here) and for the Windows calls
 * that Linux lacks. It keeps each engine instance's state so that Module's externs run under
 * Mono; it draws nothing. Build: gcc -shared -fPIC -o libSyraViaEngine.so skinengine.c -ldl
 * Every entry returns SC_OK (1) on success and SC_ERROR (0) on failure. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

#define SC_OK 1
#define SC_ERROR 0
#define MAXN 64

typedef struct { int key; int v[5]; double d[4]; } entry_t;
typedef struct { int n; entry_t e[MAXN]; } set_t;

static entry_t *find(set_t *s, int key)
{
    for (int i = 0; i < s->n; i++)
        if (s->e[i].key == key) return &s->e[i];
    return NULL;
}

static entry_t *put(set_t *s, int key)
{
    entry_t *e = find(s, key);
    if (e == NULL && s->n < MAXN) {
        e = &s->e[s->n++];
        memset(e, 0, sizeof *e);
        e->key = key;
    }
    return e;
}

static int drop(set_t *s, int key)
{
    entry_t *e = find(s, key);
    if (e == NULL) return SC_ERROR;
    *e = s->e[--s->n];
    return SC_OK;
}

/* ---- per-thread control managers: gl_SkfManager + 4 is the list ---- */
typedef struct { unsigned thread; int n; int hwnd[MAXN]; } ctrl_manager_t;
typedef struct { int n; ctrl_manager_t m[16]; } ctrl_list_t;
typedef struct { int attached; ctrl_list_t list; } skf_manager_t;
static skf_manager_t skf_manager;

void *GetSkfManager(void) { return &skf_manager; }

unsigned GetCurrentThreadId(void) { return (unsigned)syscall(SYS_gettid); }

ctrl_manager_t *GetControlsManager(ctrl_list_t *list, unsigned thread)
{
    for (int i = 0; i < list->n; i++)
        if (list->m[i].thread == thread) return &list->m[i];
    if (list->n == 16) return NULL;
    ctrl_manager_t *m = &list->m[list->n++];
    m->thread = thread;
    m->n = 0;
    return m;
}

static void hold_control(int hwnd)
{
    ctrl_manager_t *m = GetControlsManager(&skf_manager.list, GetCurrentThreadId());
    for (int i = 0; m != NULL && i < m->n; i++)
        if (m->hwnd[i] == hwnd) return;
    if (m != NULL && m->n < MAXN) m->hwnd[m->n++] = hwnd;
}

int RemoveControl(ctrl_manager_t *m, int hwnd)
{
    for (int i = 0; m != NULL && i < m->n; i++) {
        if (m->hwnd[i] != hwnd) continue;
        m->hwnd[i] = m->hwnd[--m->n];
        printf("engine: window %d left the control manager of thread %u (%d held)\n", hwnd, m->thread, m->n);
        fflush(stdout);
        return SC_OK;
    }
    return SC_ERROR;
}

/* ---- the managed window callbacks that the engine asks about the windows it decorates ---- */
typedef int (*window_query)(void *hwnd);
typedef int (*menu_query)(void *hwnd, int *count);
static window_query is_dotnet_control, is_window_frame, is_menu;
static menu_query is_menu_right_to_left;

void SetWindowCallbacks(window_query dotnet, window_query frame, window_query menu, menu_query rtl)
{
    is_dotnet_control = dotnet;
    is_window_frame = frame;
    is_menu = menu;
    is_menu_right_to_left = rtl;
}

/* ---- engine instances ---- */
typedef struct {
    int flags, registered, decoration, mode, skin_loaded, applied, threads, control;
    char skin[256];
    set_t decorated;            /* hwnd -> v[0] decorate-as type (-1: plain) */
    set_t excluded, included;   /* hwnd -> v[0] with children */
    set_t excluded_threads, included_threads;
    set_t added;                /* known added skin ids */
    set_t added_on;             /* hwnd -> v[0] added skin id */
    set_t hsl;                  /* hsl id -> v[0] type, d[] hue, saturation, lightness, opacity */
    set_t answers;              /* hwnd -> v[] .NET control, frame, menu, right-to-left, menu items */
} state_t;

typedef struct { state_t *state; } CSCSkin3;

void *new(unsigned size) { return calloc(1, size); }

int InitEngine(CSCSkin3 *skin, int flags)
{
    skin->state = calloc(1, sizeof(state_t));
    if (skin->state == NULL) return SC_ERROR;
    skin->state->flags = flags;
    return SC_OK;
}

static void ask(state_t *st, int hwnd)
{
    entry_t *e = put(&st->answers, hwnd);
    void *h = (void *)(intptr_t)hwnd;
    if (e == NULL || is_dotnet_control == NULL) return;
    e->v[0] = is_dotnet_control(h);
    e->v[1] = is_window_frame(h);
    e->v[2] = is_menu(h);
    e->v[3] = e->v[2] ? is_menu_right_to_left(h, &e->v[4]) : 0;
    printf("engine: window %d: .NET control %d, frame %d, menu %d, right-to-left %d, menu items %d\n",
           hwnd, e->v[0], e->v[1], e->v[2], e->v[3], e->v[4]);
    fflush(stdout);
}

/* decoration mode */
int SetDecorationMode(CSCSkin3 *skin, int mode) { skin->state->mode = mode; return SC_OK; }

/* apply, remove */
int ApplySkin(CSCSkin3 *skin)
{
    if (!skin->state->skin_loaded) return SC_ERROR;
    skin->state->applied = 1;
    return SC_OK;
}

int RemoveSkin(CSCSkin3 *skin)
{
    if (!skin->state->applied) return SC_ERROR;
    skin->state->applied = 0;
    return SC_OK;
}

/* update window, update control */
int UpdateWindow(CSCSkin3 *skin, int hwnd)
{
    if (!skin->state->applied) return SC_ERROR;
    ask(skin->state, hwnd);
    hold_control(hwnd);
    return SC_OK;
}

int UpdateControl(CSCSkin3 *skin, int id)
{
    if (!skin->state->applied) return SC_ERROR;
    skin->state->control = id;
    return SC_OK;
}

/* additional threads */
int AddAdditionalThread(CSCSkin3 *skin) { skin->state->threads++; return SC_OK; }

int DeleteAdditionalThread(CSCSkin3 *skin)
{
    if (skin->state->threads == 0) return SC_ERROR;
    skin->state->threads--;
    return SC_OK;
}

/* decorate as, decorate, undecorate */
int DecorateAs(CSCSkin3 *skin, int hwnd, int type)
{
    state_t *st = skin->state;
    entry_t *e;
    if (!st->decoration || find(&st->excluded, hwnd) || (e = put(&st->decorated, hwnd)) == NULL) return SC_ERROR;
    e->v[0] = type;
    ask(st, hwnd);
    hold_control(hwnd);
    return SC_OK;
}

int DoDecorate(CSCSkin3 *skin, int hwnd) { return DecorateAs(skin, hwnd, -1); }

int DoNotDecorate(CSCSkin3 *skin, int hwnd) { return drop(&skin->state->decorated, hwnd); }

/* exclude, include windows and threads */
static int move(set_t *from, set_t *to, int key, int children)
{
    entry_t *e = put(to, key);
    if (e == NULL) return SC_ERROR;
    e->v[0] = children;
    drop(from, key);
    return SC_OK;
}

int ExcludeWnd(CSCSkin3 *s, int hwnd, int children) { return move(&s->state->included, &s->state->excluded, hwnd, children); }
int ExcludeThreadWindows(CSCSkin3 *s, int thread, int children) { return move(&s->state->included_threads, &s->state->excluded_threads, thread, children); }
int IncludeWnd(CSCSkin3 *s, int hwnd, int children) { return move(&s->state->excluded, &s->state->included, hwnd, children); }
int IncludeThreadWindows(CSCSkin3 *s, int thread, int children) { return move(&s->state->excluded_threads, &s->state->included_threads, thread, children); }

/* deinit decoration resets every window, init decoration */
int DeInitDecoration(CSCSkin3 *skin)
{
    if (!skin->state->decoration) return SC_ERROR;
    skin->state->decoration = 0;
    skin->state->decorated.n = 0;
    return SC_OK;
}

int InitDecoration(CSCSkin3 *skin, int mode) { skin->state->decoration = 1; return SC_OK; }

/* load skin from a resource handle, or from a file: the first line names the skin, each
 * further non-empty line is an added skin style, numbered from 1 */
int LoadSkinFromResource(CSCSkin3 *skin, int module, int resource)
{
    if (resource == 0) return SC_ERROR;
    snprintf(skin->state->skin, sizeof skin->state->skin, "resource %d of module %d", resource, module);
    skin->state->skin_loaded = 1;
    skin->state->applied = 0;
    skin->state->added.n = 0;
    return SC_OK;
}

static void utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text != NULL && *text && n + 4 < size; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c == '\\') c = '/'; /* Windows path separator */
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int LoadSkinFromFile(CSCSkin3 *skin, const uint16_t *file)
{
    state_t *st = skin->state;
    char path[4096], line[256];
    utf8(file, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (f == NULL) return SC_ERROR;
    if (fgets(line, sizeof line, f) == NULL) { fclose(f); return SC_ERROR; }
    line[strcspn(line, "\r\n")] = 0;
    strcpy(st->skin, line);
    st->added.n = 0;
    for (int id = 1; fgets(line, sizeof line, f) != NULL; ) {
        if (line[strspn(line, " \t\r\n")] != 0) put(&st->added, id++);
    }
    fclose(f);
    st->skin_loaded = 1;
    st->applied = 0;
    return SC_OK;
}

/* remove / delete / apply added skin */
int RemoveAddedSkin(CSCSkin3 *skin, short id)
{
    state_t *st = skin->state;
    if (!find(&st->added, id)) return SC_ERROR;
    for (int i = st->added_on.n - 1; i >= 0; i--)
        if (st->added_on.e[i].v[0] == id) drop(&st->added_on, st->added_on.e[i].key);
    return SC_OK;
}

int DeleteAddedSkin(CSCSkin3 *skin, short id)
{
    if (RemoveAddedSkin(skin, id) == SC_ERROR) return SC_ERROR;
    return drop(&skin->state->added, id);
}

int ApplyAddedSkin(CSCSkin3 *skin, int hwnd, short id)
{
    entry_t *e;
    if (!find(&skin->state->added, id) || (e = put(&skin->state->added_on, hwnd)) == NULL) return SC_ERROR;
    e->v[0] = id;
    return SC_OK;
}

/* clear skin, clear window */
int ClearSkin(CSCSkin3 *skin)
{
    state_t *st = skin->state;
    st->skin_loaded = st->applied = 0;
    st->skin[0] = 0;
    st->added.n = st->added_on.n = 0;
    return SC_OK;
}

int ClearWnd(CSCSkin3 *skin, int hwnd, int children)
{
    state_t *st = skin->state;
    int held = drop(&st->decorated, hwnd) | drop(&st->included, hwnd) | drop(&st->excluded, hwnd) | drop(&st->added_on, hwnd);
    return held ? SC_OK : SC_ERROR;
}

/* begin / modify / end HSL */
int BeginHSL(CSCSkin3 *skin, int type, int id)
{
    entry_t *e = put(&skin->state->hsl, id);
    if (e == NULL) return SC_ERROR;
    e->v[0] = type;
    return SC_OK;
}

int ModifyHSL(CSCSkin3 *skin, int id, double hue, double saturation, double lightness, double opacity)
{
    entry_t *e = find(&skin->state->hsl, id);
    if (e == NULL) return SC_ERROR;
    e->d[0] = hue;
    e->d[1] = saturation;
    e->d[2] = lightness;
    e->d[3] = opacity;
    return SC_OK;
}

int EndHSL(CSCSkin3 *skin, int id) { return drop(&skin->state->hsl, id); }

/* about: the engine's dialog is not shown here */
int About(CSCSkin3 *skin)
{
    printf("engine: about, skin \"%s\", %s\n", skin->state->skin, skin->state->registered ? "registered" : "unregistered");
    fflush(stdout);
    return SC_OK;
}

/* 29 licence keys: the stand-in has no licence server and refuses every key */
int SkinMethod29(CSCSkin3 *skin, const uint16_t *name, const uint16_t *company, const uint16_t *email, const uint16_t *key)
{
    skin->state->registered = 0;
    return SC_ERROR;
}

/* ---- Windows calls ---- */
int _DllMainCRTStartup(void *module, unsigned reason, void *reserved)
{
    skf_manager.attached = reason == 1;
    if (reason == 0) skf_manager.list.n = 0;
    return 1;
}

typedef struct { void *debug_info; int lock_count, recursion_count; void *owner, *semaphore; uintptr_t spin_count; } critical_section_t;

void InitializeCriticalSection(critical_section_t *section)
{
    memset(section, 0, sizeof *section);
    section->lock_count = -1;
}

unsigned GetSysColor(int index)
{
    switch (index) {
    case 5: return 0xFFFFFF;  /* COLOR_WINDOW */
    case 8: return 0x000000;  /* COLOR_WINDOWTEXT */
    default: return 0xF0F0F0; /* COLOR_BTNFACE */
    }
}

int SendMessageA(void *hwnd, unsigned message, unsigned wparam, int lparam)
{
    return message == 0x1000 ? (int)GetSysColor(5) : 0; /* LVM_GETBKCOLOR: the default window colour */
}

/* Raises the managed exception that Marshal.GetExceptionForHR gives for hr, through the Mono
 * runtime that hosts this library. */
static void raise_hr(int hr)
{
    void *(*corlib)(void) = dlsym(RTLD_DEFAULT, "mono_get_corlib");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void (*raise)(void *) = dlsym(RTLD_DEFAULT, "mono_raise_exception");
    void *marshal = class_from_name(corlib(), "System.Runtime.InteropServices", "Marshal");
    void *args[1] = { &hr };
    raise(invoke(method_from_name(marshal, "GetExceptionForHR", 1), NULL, args, NULL));
}

void AfxThrowOleException(int hr) { raise_hr(hr); }

void AfxThrowMemoryException(void) { raise_hr((int)0x8007000E); }
