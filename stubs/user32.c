/* Stand-in for Windows' user32 over X11, not the real library: the five functions the launcher calls,
   on the display that DISPLAY names (Xvfb here). Mono loads it as libuser32.so for user32.dll. */
#include <iconv.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xatom.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/XRes.h>

typedef int (*EnumProc)(Window h, void *l);
static Display *pantalla;

static int ignorar(Display *d, XErrorEvent *e) { return 0; }

static Display *abrir(void)
{
    if (!pantalla && (pantalla = XOpenDisplay(NULL))) XSetErrorHandler(ignorar);
    return pantalla;
}

/* Converts n bytes from encoding de into at most m bytes in a; returns the bytes written. */
static size_t convertir(const char *de, const char *a, char *ent, size_t n, char *sal, size_t m)
{
    iconv_t c = iconv_open(a, de);
    size_t libre = m;
    iconv(c, &ent, &n, &sal, &libre);
    iconv_close(c);
    return m - libre;
}

int EnumWindows(EnumProc cb, void *l)
{
    Window raiz, padre, *hijos = NULL;
    unsigned int n, i;
    if (!abrir() || !XQueryTree(pantalla, DefaultRootWindow(pantalla), &raiz, &padre, &hijos, &n)) return 0;
    for (i = 0; i < n && cb(hijos[i], l); i++) ;
    if (hijos) XFree(hijos);
    return 1;
}

unsigned int GetWindowThreadProcessId(Window h, unsigned int *pid)
{
    XResClientIdSpec spec = { h, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *v = NULL;
    long n = 0, i;
    *pid = 0;
    if (!abrir() || XResQueryClientIds(pantalla, 1, &spec, &n, &v) != Success) return 0;
    for (i = 0; i < n; i++)
        if (XResGetClientPid(&v[i]) > 0) *pid = XResGetClientPid(&v[i]);
    XResClientIdsDestroy(n, v);
    return *pid;
}

int IsWindowVisible(Window h)
{
    XWindowAttributes a;
    return abrir() && XGetWindowAttributes(pantalla, h, &a) && a.map_state == IsViewable;
}

int GetWindowText(Window h, uint16_t *s, int n)
{
    XTextProperty p;
    char **lista;
    int k, i = 0;
    if (n <= 0) return 0;
    if (abrir() && XGetWMName(pantalla, h, &p) && Xutf8TextPropertyToTextList(pantalla, &p, &lista, &k) == Success)
    {
        if (k > 0) i = convertir("UTF-8", "UTF-16LE", lista[0], strlen(lista[0]), (char *)s, 2 * (n - 1)) / 2;
        XFreeStringList(lista);
    }
    s[i] = 0;
    return i;
}

int SetWindowText(Window h, const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char texto[4 * n + 1];
    n = convertir("UTF-16LE", "UTF-8", (char *)s, 2 * n, texto, sizeof texto);
    Atom utf8 = XInternAtom(abrir(), "UTF8_STRING", False);
    XChangeProperty(pantalla, h, XA_WM_NAME, utf8, 8, PropModeReplace, (unsigned char *)texto, n);
    XChangeProperty(pantalla, h, XInternAtom(pantalla, "_NET_WM_NAME", False), utf8, 8, PropModeReplace, (unsigned char *)texto, n);
    XFlush(pantalla);
    return 1;
}
