/*
 * device.c: a stand-in for the phone's coredll, BthUtil and cellcore libraries, for running
 * mPhoneSchedule under Mono on Linux (the device itself is not rebuilt). Mono dllmap lines route
 * the program's P/Invoke calls here. Windows are X windows on DISPLAY; every call that acts
 * writes one line to the file named by DEVICE_LOG (stderr when unset or empty).
 *
 * Build: gcc -shared -fPIC -O2 -o libdevice.so stubs/device/device.c -lX11 -pthread
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define SW_MINIMIZE        6
#define QUERYESCSUPPORT    8
#define SETPOWERMANAGEMENT 6147
#define CSIDL_STARTUP      7

static Display *display;
static int bth_mode; /* 0 off, 1 connectable, 2 discoverable */

static void device_log(const char *fmt, ...)
{
    const char *name = getenv("DEVICE_LOG");
    FILE *f = (name && *name) ? fopen(name, "a") : NULL;
    va_list ap;

    va_start(ap, fmt);
    vfprintf(f ? f : stderr, fmt, ap);
    va_end(ap);
    fputc('\n', f ? f : stderr);
    if (f)
        fclose(f);
}

static const char *str(const char *s)
{
    return s ? s : "(null)";
}

static Display *get_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* Windows may vanish while the tree is walked; such errors are ignored for that time. */
static int ignore_error(Display *d, XErrorEvent *e)
{
    return 0;
}

/* ---- coredll: windows ---- */

static int has_title(Display *d, Window w, const char *title)
{
    char *name = NULL;
    Atom type;
    int format, match = 0;
    unsigned long n, after;
    unsigned char *data = NULL;

    if (XFetchName(d, w, &name) && name) {
        match = strcmp(name, title) == 0;
        XFree(name);
    }
    if (!match && XGetWindowProperty(d, w, XInternAtom(d, "_NET_WM_NAME", False), 0, 1024,
                                     False, XInternAtom(d, "UTF8_STRING", False), &type,
                                     &format, &n, &after, &data) == Success && data) {
        match = strcmp((char *)data, title) == 0;
        XFree(data);
    }
    return match;
}

static Window find_in(Display *d, Window w, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n, i;

    if (has_title(d, w, title))
        return w;
    if (!XQueryTree(d, w, &root, &parent, &children, &n))
        return 0;
    for (i = 0; i < n && !found; i++)
        found = find_in(d, children[i], title);
    if (children)
        XFree(children);
    return found;
}

static int find_in_tree(Display *d, Window w, Window target)
{
    Window root, parent, *children = NULL;
    unsigned int n, i;
    int found = w == target;

    if (!found && XQueryTree(d, w, &root, &parent, &children, &n))
        for (i = 0; i < n && !found; i++)
            found = find_in_tree(d, children[i], target);
    if (children)
        XFree(children);
    return found;
}

void *FindWindow(const char *cls, const char *title)
{
    Display *d = get_display();
    int (*old)(Display *, XErrorEvent *);
    Window w;

    if (!d || !title)
        return 0;
    old = XSetErrorHandler(ignore_error);
    w = find_in(d, DefaultRootWindow(d), title);
    XSync(d, False);
    XSetErrorHandler(old);
    return (void *)(uintptr_t)w;
}

static int is_viewable(Display *d, Window w)
{
    XWindowAttributes attr;

    return find_in_tree(d, DefaultRootWindow(d), w) && XGetWindowAttributes(d, w, &attr) &&
           attr.map_state == IsViewable;
}

/* A window minimised before it is first shown (from the program's Load) is iconified once it is
 * up: Mono shows and activates a new window after Load, which would restore it. On a display of
 * its own, for up to 3 seconds, it iconifies the window again each time it is found shown. */
static void *iconify_when_shown(void *arg)
{
    Window w = (Window)(uintptr_t)arg;
    Display *d = XOpenDisplay(NULL);
    int i, shown = 0;

    for (i = 0; d && i < 60; i++) {
        usleep(50000);
        if (is_viewable(d, w) && ++shown % 4 == 0) {
            XIconifyWindow(d, w, DefaultScreen(d));
            XFlush(d);
        }
    }
    if (d)
        XCloseDisplay(d);
    return NULL;
}

int ShowWindow(void *hwnd, int cmd)
{
    Display *d = get_display();
    Window w = (Window)(uintptr_t)hwnd;
    XWindowAttributes attr;
    pthread_t thread;

    if (d && w && cmd == SW_MINIMIZE) {
        if (XGetWindowAttributes(d, w, &attr) && attr.map_state == IsUnmapped &&
            pthread_create(&thread, NULL, iconify_when_shown, hwnd) == 0)
            pthread_detach(thread);
        else
            XIconifyWindow(d, w, DefaultScreen(d));
        XFlush(d);
    }
    device_log("ShowWindow %lu %d", (unsigned long)(uintptr_t)hwnd, cmd);
    return 1;
}

int SetForegroundWindow(void *hwnd)
{
    Display *d = get_display();
    Window w = (Window)(uintptr_t)hwnd;
    XEvent ev;

    if (d && w) {
        memset(&ev, 0, sizeof ev);
        ev.xclient.type = ClientMessage;
        ev.xclient.window = w;
        ev.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
        ev.xclient.format = 32;
        ev.xclient.data.l[0] = 2; /* source: pager, i.e. a direct user request */
        ev.xclient.data.l[1] = CurrentTime;
        XSendEvent(d, DefaultRootWindow(d), False,
                   SubstructureRedirectMask | SubstructureNotifyMask, &ev);
        XRaiseWindow(d, w);
        XFlush(d);
    }
    device_log("SetForegroundWindow %lu", (unsigned long)(uintptr_t)hwnd);
    return w != 0;
}

/* ---- coredll: display power ---- */

void *GetDC(void *hwnd)
{
    return (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    return 1;
}

intptr_t ExtEscape(void *hdc, int esc, int cbIn, const int *in, int cbOut, void *out)
{
    if (esc == QUERYESCSUPPORT)
        return in && (*in == QUERYESCSUPPORT || *in == SETPOWERMANAGEMENT);
    if (esc == SETPOWERMANAGEMENT) {
        device_log("ExtEscape SETPOWERMANAGEMENT %d", in[2]);
        return 1;
    }
    return 0;
}

/* ---- coredll: sound, wake-up, folders, processes ---- */

int PlaySound(const char *name, void *module, int flags)
{
    char *path, *p;
    int exists;

    if (!name)
        return 0;
    if (strncmp(name, "file:", 5) == 0) {
        name += 5;
        while (name[0] == '/' && name[1] == '/')
            name++;
    }
    path = malloc(strlen(name) + 1);
    strcpy(path, name);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    exists = access(path, F_OK) == 0;
    device_log("PlaySound %s %s", path, exists ? "exists" : "missing");
    free(path);
    return exists;
}

int CeRunAppAtTime(const char *app, const unsigned short *st)
{
    if (st)
        device_log("CeRunAppAtTime %s %04u-%02u-%02u %02u:%02u", str(app),
                   st[0], st[1], st[3], st[4], st[5]);
    else
        device_log("CeRunAppAtTime %s cancelled", str(app));
    return 1;
}

int SHGetSpecialFolderPath(int owner, char *buf, unsigned int folder, int create)
{
    static const char startup[] = "windows\\StartUp"; /* 15 characters and the NUL */

    if (folder != CSIDL_STARTUP)
        return 0;
    memcpy(buf, startup, sizeof startup);
    return 1;
}

int CreateProcess(const char *image, const char *cmdline, void *pa, void *ta, int inherit,
                  int flags, void *env, void *dir, void *si, void *pi)
{
    device_log("CreateProcess %s %s", str(image), str(cmdline));
    return 1;
}

/* ---- BthUtil ---- */

int BthSetMode(int mode)
{
    bth_mode = mode;
    device_log("BthSetMode %d", mode);
    return 0;
}

int BthGetMode(int *mode)
{
    *mode = bth_mode;
    return 0;
}

/* ---- cellcore ---- */

intptr_t SimInitialize(void *flags, void *cb, void *param, void **phSim)
{
    *phSim = (void *)1;
    return 0;
}

intptr_t SimUnlockPhone(void *hSim, const char *pin, const char *newPin)
{
    device_log("SimUnlockPhone %s", str(pin));
    return 0;
}

intptr_t SimDeinitialize(void *hSim)
{
    return 0;
}
