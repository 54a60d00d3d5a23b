/*
 * Stand-in for Windows CE's coredll.dll and commctrl.dll, built as libcoredll.so and libCommctrl.so
 * so that Mono loads it for "coredll.dll", "coredll" and "Commctrl.dll". It is no Windows CE: it
 * exports only the calls that the project makes, and does their window work on the X server of
 * $DISPLAY, where Mono's WinForms keeps each control as an X window named by the control's Text.
 * A window of class SysDateTimePick32 is a small date-time picker of its own: it holds a SYSTEMTIME
 * and a format, and shows that time in that format as its name and its background.
 * Text is UTF-16 as on Windows CE; X calls are serialised, as Dispose may run on the finalizer thread.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>

#define GW_HWNDNEXT 2
#define GW_CHILD 5
#define WS_CHILD 0x40000000u
#define DTS_TIMEFORMAT 0x0009u
#define DTM_GETSYSTEMTIME 0x1001
#define DTM_SETSYSTEMTIME 0x1002
#define DTM_SETFORMAT 0x1032

typedef struct { uint16_t Year, Month, DayOfWeek, Day, Hour, Minute, Second, MilliSecond; } SYSTEMTIME;

/* A window that CreateWindowEx made; picker is set for SysDateTimePick32. */
typedef struct Made {
    Window w;
    int picker, width, height;
    unsigned style;
    SYSTEMTIME st;
    char format[128];           /* UTF-8; empty means the default */
    struct Made *next;
} Made;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static Made *made;
static XErrorHandler chained;

/* Errors on our own connection (a window already gone with its form) are ignored; others go on. */
static int onError(Display *d, XErrorEvent *e)
{
    if (d == dpy)
        return 0;
    return chained ? chained(d, e) : 0;
}

/* Takes the lock and the connection; WinForms may set its own error handler after ours. */
static Display *enter(void)
{
    XErrorHandler old;
    pthread_mutex_lock(&lock);
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    old = XSetErrorHandler(onError);
    if (old != onError)
        chained = old;
    return dpy;
}

static void leave(void)
{
    if (dpy)
        XSync(dpy, False);
    pthread_mutex_unlock(&lock);
}

static Made *find(Window w)
{
    Made *m;
    for (m = made; m && m->w != w; m = m->next)
        ;
    return m;
}

static void toUtf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        if (*s < 0x80)
            out[n++] = (char)*s;
        else if (*s < 0x800) {
            out[n++] = (char)(0xC0 | *s >> 6);
            out[n++] = (char)(0x80 | (*s & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | *s >> 12);
            out[n++] = (char)(0x80 | (*s >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        }
    }
    out[n] = 0;
}

/* The window's name as WinForms stores it: _NET_WM_NAME in UTF-8, else WM_NAME. */
static char *nameOf(Window w)
{
    Atom names[2], type;
    int i, format;
    unsigned long count, rest;
    unsigned char *data = NULL;
    names[0] = XInternAtom(dpy, "_NET_WM_NAME", False);
    names[1] = XA_WM_NAME;
    for (i = 0; i < 2; i++) {
        if (XGetWindowProperty(dpy, w, names[i], 0, 1024, False, AnyPropertyType, &type, &format,
                               &count, &rest, &data) == Success && data && format == 8)
            return (char *)data;
        if (data)
            XFree(data);
        data = NULL;
    }
    return NULL;
}

static void put(char **out, char *end, const char *text)
{
    while (*text && *out < end)
        *(*out)++ = *text++;
}

/* Formats the time: d dd M MM yy yyyy h hh H HH m mm s ss t tt, 'quoted' text and others as they are. */
static void show(const SYSTEMTIME *st, const char *format, char *out, size_t size)
{
    char *end = out + size - 1, num[8];
    int hour12 = st->Hour % 12 ? st->Hour % 12 : 12, n, value;
    while (*format) {
        char c = *format;
        if (c == '\'') {
            for (format++; *format && *format != '\''; format++)
                if (out < end)
                    *out++ = *format;
            if (*format)
                format++;
            continue;
        }
        for (n = 1; format[n] == c; n++)
            ;
        if (c == 'y')
            n = n >= 4 ? 4 : n > 2 ? 2 : n;
        else if (strchr("dMhHmst", c))
            n = n > 2 ? 2 : n;
        else
            n = 1;
        value = c == 'd' ? st->Day : c == 'M' ? st->Month : c == 'h' ? hour12 : c == 'H' ? st->Hour
              : c == 'm' ? st->Minute : c == 's' ? st->Second : c == 'y' ? st->Year % (n == 4 ? 10000 : 100) : -1;
        if (c == 't')
            put(&out, end, st->Hour < 12 ? (n == 1 ? "A" : "AM") : (n == 1 ? "P" : "PM"));
        else if (value >= 0) {
            snprintf(num, sizeof num, "%0*d", n, value);
            put(&out, end, num);
        } else
            put(&out, end, (char[2]){ c, 0 });
        format += n;
    }
    *out = 0;
}

/* Shows the picker's time as its name and, through a background pixmap, in the window itself. */
static void redraw(Made *m)
{
    char text[256];
    Pixmap pm;
    GC gc;
    int screen = DefaultScreen(dpy);
    show(&m->st, m->format[0] ? m->format : m->style & DTS_TIMEFORMAT ? "h:mm:ss tt" : "M/d/yyyy", text, sizeof text);
    XChangeProperty(dpy, m->w, XInternAtom(dpy, "_NET_WM_NAME", False), XInternAtom(dpy, "UTF8_STRING", False),
                    8, PropModeReplace, (unsigned char *)text, (int)strlen(text));
    pm = XCreatePixmap(dpy, m->w, m->width, m->height, DefaultDepth(dpy, screen));
    gc = XCreateGC(dpy, pm, 0, NULL);
    XSetForeground(dpy, gc, WhitePixel(dpy, screen));
    XFillRectangle(dpy, pm, gc, 0, 0, m->width, m->height);
    XSetForeground(dpy, gc, BlackPixel(dpy, screen));
    XDrawRectangle(dpy, pm, gc, 0, 0, m->width - 1, m->height - 1);
    XDrawString(dpy, pm, gc, 3, m->height / 2 + 5, text, (int)strlen(text));
    XSetWindowBackgroundPixmap(dpy, m->w, pm);
    XClearWindow(dpy, m->w);
    XFreeGC(dpy, gc);
    XFreePixmap(dpy, pm);
}

int InitCommonControlsEx(const int32_t *p)
{
    return p && p[0] == 8;
}

unsigned long FindWindow(const uint16_t *cls, const uint16_t *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char want[256];
    Display *d = enter();
    toUtf8(title ? title : cls, want, sizeof want);
    if (d && XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count)) {
        for (i = 0; i < count && !found; i++) {
            if (title) {
                char *name = nameOf(children[i]);
                found = name && !strcmp(name, want) ? children[i] : 0;
                if (name)
                    XFree(name);
            } else {
                XClassHint hint;
                if (XGetClassHint(d, children[i], &hint)) {
                    found = !strcmp(hint.res_class, want) || !strcmp(hint.res_name, want) ? children[i] : 0;
                    XFree(hint.res_name);
                    XFree(hint.res_class);
                }
            }
        }
        if (children)
            XFree(children);
    }
    leave();
    return found;
}

unsigned long GetWindow(unsigned long h, int cmd)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    Display *d;
    if (!h)
        return 0;
    d = enter();
    if (d && cmd == GW_CHILD && XQueryTree(d, h, &root, &parent, &children, &count)) {
        found = count ? children[0] : 0;
    } else if (d && cmd == GW_HWNDNEXT && XQueryTree(d, h, &root, &parent, &children, &count)) {
        if (children)
            XFree(children);
        children = NULL;
        if (XQueryTree(d, parent, &root, &parent, &children, &count))
            for (i = 0; i + 1 < count; i++)
                if (children[i] == h)
                    found = children[i + 1];
    }
    if (children)
        XFree(children);
    leave();
    return found;
}

int GetWindowText(unsigned long h, uint16_t *buf, int len)
{
    const unsigned char *s;
    char *name;
    int n = 0;
    if (!h || len <= 0)
        return 0;
    enter();
    name = dpy ? nameOf(h) : NULL;
    /* UTF-8 to UTF-16, at most len - 1 characters and a NUL */
    for (s = (unsigned char *)name; s && *s && n < len - 1; n++) {
        if (*s < 0x80)
            buf[n] = *s++;
        else if (*s < 0xE0 && s[1]) {
            buf[n] = (uint16_t)((*s & 0x1F) << 6 | (s[1] & 0x3F));
            s += 2;
        } else if (s[1] && s[2]) {
            buf[n] = (uint16_t)((*s & 0x0F) << 12 | (s[1] & 0x3F) << 6 | (s[2] & 0x3F));
            s += 3;
        } else
            break;
    }
    buf[n] = 0;
    if (name)
        XFree(name);
    leave();
    return n;
}

unsigned long CreateWindowEx(unsigned ex, const uint16_t *cls, const uint16_t *name, unsigned style, int x, int y,
                             int width, int height, unsigned long parent, int menu, int inst, const uint16_t *param)
{
    char text[256];
    Made *m;
    XClassHint hint;
    struct timeval now;
    struct tm local;
    Display *d;
    if (!parent && (style & WS_CHILD))
        return 0;
    d = enter();
    if (!d)
        return leave(), 0;
    m = calloc(1, sizeof *m);
    m->width = width > 0 ? width : 1;
    m->height = height > 0 ? height : 1;
    m->style = style;
    m->w = XCreateSimpleWindow(d, parent ? parent : DefaultRootWindow(d), x, y, m->width, m->height, 0,
                               BlackPixel(d, DefaultScreen(d)), WhitePixel(d, DefaultScreen(d)));
    toUtf8(cls, text, sizeof text);
    hint.res_name = hint.res_class = text;
    XSetClassHint(d, m->w, &hint);
    m->picker = !strcmp(text, "SysDateTimePick32");
    if (m->picker) {
        gettimeofday(&now, NULL);
        localtime_r(&now.tv_sec, &local);
        m->st = (SYSTEMTIME){ local.tm_year + 1900, local.tm_mon + 1, local.tm_wday, local.tm_mday,
                              local.tm_hour, local.tm_min, local.tm_sec, now.tv_usec / 1000 };
        redraw(m);
    } else {
        toUtf8(name, text, sizeof text);
        XStoreName(d, m->w, text);
    }
    XMapWindow(d, m->w);
    m->next = made;
    made = m;
    leave();
    return m->w;
}

int SendMessage(unsigned long h, int msg, int wparam, void *lparam)
{
    Made *m;
    int result = 0;
    if (!h)
        return 0;
    enter();
    m = find(h);
    if (m && m->picker) {
        if (msg == DTM_GETSYSTEMTIME && lparam) {
            memcpy(lparam, &m->st, sizeof m->st);
        } else if (msg == DTM_SETSYSTEMTIME && lparam) {
            memcpy(&m->st, lparam, sizeof m->st);
            result = 1;
        } else if (msg == DTM_SETFORMAT) {
            toUtf8(lparam, m->format, sizeof m->format);
            result = 1;
        }
        if (result)
            redraw(m);
    }
    leave();
    return result;
}

int DestroyWindow(unsigned long h)
{
    Made **p, *m;
    XWindowAttributes attributes;
    int result = 0;
    if (!h)
        return 0;
    enter();
    for (p = &made; *p && (*p)->w != h; p = &(*p)->next)
        ;
    if ((m = *p)) {
        *p = m->next;
        free(m);
        if (XGetWindowAttributes(dpy, h, &attributes)) {
            XDestroyWindow(dpy, h);
            result = 1;
        }
    }
    leave();
    return result;
}
