/* Stand-in for user32.dll (libuser32.so, loaded by Mono for DllImport("user32.dll")): the User32
 * functions ScreenRecorder calls, done over X11 with Xlib and XFixes.
 * A window handle is an X Window id. The top-level windows are the client windows of the root:
 * its children, or under a reparenting window manager the window in each frame that carries
 * WM_STATE. Text is UTF-8, as Mono marshals these imports' ANSI strings and StringBuilders.
 * GetCursorInfo hands the X cursor image back as a libgdiplus bitmap, which is what Mono's
 * Icon.FromHandle takes for an icon handle (it copies it); the bitmap stays valid until the
 * cursor changes. */
#include <X11/Xatom.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/Xfixes.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int cbSize, flags; void *hCursor; POINT pt; } CURSORINFO;
typedef BOOL (*EnumProc)(Window hwnd, intptr_t lParam);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static Window root;
static int failed;
static int (*prev_handler)(Display *, XErrorEvent *);

/* Errors on this library's display (e.g. a window that is gone) only mark the call failed;
 * errors on other displays (Mono's Windows Forms) go on to the handler that was there. */
static int on_error(Display *d, XErrorEvent *e)
{
	if (d == dpy)
		return failed = 1, 0;
	return prev_handler ? prev_handler(d, e) : 0;
}

/* Takes the lock and opens the display on first use. */
static int enter(void)
{
	int (*h)(Display *, XErrorEvent *), major = 5, minor = 0;
	pthread_mutex_lock(&lock);
	if (!dpy && (dpy = XOpenDisplay(NULL))) {
		root = DefaultRootWindow(dpy);
		XFixesQueryVersion(dpy, &major, &minor);
	}
	if (!dpy)
		return pthread_mutex_unlock(&lock), 0;
	if ((h = XSetErrorHandler(on_error)) != on_error)
		prev_handler = h;
	failed = 0;
	return 1;
}

static BOOL leave(BOOL result)
{
	result = result && !failed;
	pthread_mutex_unlock(&lock);
	return result;
}

/* A property's data (XFree it) and item count, or NULL. */
static unsigned char *prop(Window w, const char *name, Atom type, unsigned long *n)
{
	Atom t = None;
	int f;
	unsigned long after;
	unsigned char *d = NULL;
	if (XGetWindowProperty(dpy, w, XInternAtom(dpy, name, False), 0, 1 << 20, False, type, &t, &f, n, &after, &d) != Success || t == None) {
		if (d)
			XFree(d);
		return NULL;
	}
	return d;
}

/* The window at most depth levels below w that carries WM_STATE, or 0. */
static Window find_client(Window w, int depth)
{
	Window r, p, *kids = NULL, found = 0;
	unsigned int n = 0, i;
	unsigned long c;
	unsigned char *d = prop(w, "WM_STATE", AnyPropertyType, &c);
	if (d)
		return XFree(d), w;
	if (depth > 0 && XQueryTree(dpy, w, &r, &p, &kids, &n))
		for (i = 0; i < n && !found; i++)
			found = find_client(kids[i], depth - 1);
	if (kids)
		XFree(kids);
	return found;
}

/* The ancestor of w (or w) that is a child of the root, or 0. */
static Window top(Window w)
{
	Window r, p, *kids;
	unsigned int n;
	while (XQueryTree(dpy, w, &r, &p, &kids, &n)) {
		if (kids)
			XFree(kids);
		if (p == r || p == None)
			return w;
		w = p;
	}
	return 0;
}

static Window client_of(Window w)
{
	Window c = find_client(w, 3);
	return c ? c : w;
}

/* The window's title as UTF-8 (free it), or NULL. */
static char *title(Window w)
{
	unsigned long n;
	char *s = NULL;
	unsigned char *d = prop(w, "_NET_WM_NAME", XInternAtom(dpy, "UTF8_STRING", False), &n);
	if (!d)
		d = prop(w, "WM_NAME", AnyPropertyType, &n);
	if (d)
		s = strndup((char *)d, n), XFree(d);
	return s;
}

/* Copies s into buf of max bytes with the null, cutting no UTF-8 character; returns the bytes. */
static int copy_text(const char *s, char *buf, int max)
{
	int n = s ? (int)strlen(s) : 0;
	if (!buf || max <= 0)
		return 0;
	if (n > max - 1)
		for (n = max - 1; n > 0 && (s[n] & 0xC0) == 0x80; n--)
			;
	if (n)
		memcpy(buf, s, n);
	buf[n] = 0;
	return n;
}

BOOL EnumWindows(EnumProc proc, intptr_t lParam)
{
	Window r, p, *kids = NULL, *list;
	unsigned int n = 0, i;
	if (!enter())
		return 0;
	XQueryTree(dpy, root, &r, &p, &kids, &n);
	list = malloc((n + 1) * sizeof *list);
	for (i = 0; i < n; i++)
		list[i] = client_of(kids[n - 1 - i]); /* topmost first, as in the Z order */
	if (kids)
		XFree(kids);
	leave(1);
	for (i = 0; i < n && proc(list[i], lParam); i++)
		;
	free(list);
	return 1;
}

int GetWindowTextLength(Window w)
{
	char *s;
	int n = 0;
	if (!enter())
		return 0;
	if ((s = title(w)))
		n = strlen(s), free(s);
	leave(1);
	return n;
}

int GetWindowText(Window w, char *buf, int max)
{
	char *s;
	int n;
	if (!enter())
		return 0;
	s = title(w);
	n = copy_text(s, buf, max);
	free(s);
	leave(1);
	return n;
}

int GetClassName(Window w, char *buf, int max)
{
	XClassHint h = { NULL, NULL };
	int n = 0;
	if (!enter())
		return 0;
	if (XGetClassHint(dpy, w, &h))
		n = copy_text(h.res_class, buf, max);
	if (h.res_name)
		XFree(h.res_name);
	if (h.res_class)
		XFree(h.res_class);
	leave(1);
	return n;
}

/* The bounds in root coordinates, borders included; a managed client's are those of its frame. */
BOOL GetWindowRect(Window w, RECT *rc)
{
	XWindowAttributes a;
	Window c, f = w;
	unsigned long n;
	unsigned char *d;
	int x, y;
	if (!enter())
		return 0;
	if ((d = prop(w, "WM_STATE", AnyPropertyType, &n)))
		XFree(d), f = top(w);
	if (!f || !XGetWindowAttributes(dpy, f, &a) || !XTranslateCoordinates(dpy, f, root, 0, 0, &x, &y, &c))
		return leave(0);
	*rc = (RECT){ x - a.border_width, y - a.border_width, x + a.width + a.border_width, y + a.height + a.border_width };
	return leave(1);
}

BOOL GetClientRect(Window w, RECT *rc)
{
	XWindowAttributes a;
	if (!enter())
		return 0;
	if (!XGetWindowAttributes(dpy, w, &a))
		return leave(0);
	*rc = (RECT){ 0, 0, a.width, a.height };
	return leave(1);
}

static BOOL translate(Window w, POINT *p, int to_screen)
{
	Window c;
	if (!enter())
		return 0;
	if (!XTranslateCoordinates(dpy, to_screen ? w : root, to_screen ? root : w, p->x, p->y, &p->x, &p->y, &c))
		return leave(0);
	return leave(1);
}

BOOL ClientToScreen(Window w, POINT *p)
{
	return translate(w, p, 1);
}

BOOL ScreenToClient(Window w, POINT *p)
{
	return translate(w, p, 0);
}

BOOL GetCursorPos(POINT *p)
{
	Window r, c;
	int x, y, wx, wy;
	unsigned int m;
	if (!enter())
		return 0;
	if (!XQueryPointer(dpy, root, &r, &c, &x, &y, &wx, &wy, &m))
		return leave(0);
	*p = (POINT){ x, y };
	return leave(1);
}

BOOL GetCursorInfo(CURSORINFO *ci)
{
	static int (*create)(int, int, int, int, void *, void **), (*dispose)(void *);
	static void *bitmap;
	static uint32_t *pixels;
	static unsigned long serial;
	static int shown;
	XFixesCursorImage *img;
	void *lib;
	int i;
	if (!ci || ci->cbSize != sizeof *ci || !enter())
		return 0;
	if (!create && (lib = dlopen("libgdiplus.so.0", RTLD_LAZY))) {
		create = (int (*)(int, int, int, int, void *, void **))dlsym(lib, "GdipCreateBitmapFromScan0");
		dispose = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
	}
	if (!create || !dispose || !(img = XFixesGetCursorImage(dpy)))
		return leave(0);
	if (!bitmap || img->cursor_serial != serial) {
		if (bitmap)
			dispose(bitmap), bitmap = NULL;
		free(pixels);
		pixels = malloc((size_t)img->width * img->height * 4);
		for (i = shown = 0; i < img->width * img->height; i++)
			shown |= (pixels[i] = (uint32_t)img->pixels[i]) >> 24 != 0;
		/* 0xE200B is Format32bppPArgb: X cursor images are premultiplied ARGB */
		if (create(img->width, img->height, img->width * 4, 0xE200B, pixels, &bitmap) != 0)
			bitmap = NULL;
		serial = img->cursor_serial;
	}
	ci->flags = shown; /* CURSOR_SHOWING unless the cursor image is blank */
	ci->hCursor = bitmap;
	ci->pt = (POINT){ img->x, img->y };
	XFree(img);
	return leave(bitmap != NULL);
}

BOOL IsWindow(Window w)
{
	XWindowAttributes a;
	if (!enter())
		return 0;
	return leave(XGetWindowAttributes(dpy, w, &a));
}

BOOL IsWindowVisible(Window w)
{
	XWindowAttributes a;
	if (!enter())
		return 0;
	return leave(XGetWindowAttributes(dpy, w, &a) && a.map_state == IsViewable);
}

BOOL IsIconic(Window w)
{
	unsigned long n, i;
	long *d;
	BOOL r = 0;
	Atom hidden;
	if (!enter())
		return 0;
	if ((d = (long *)prop(w, "WM_STATE", AnyPropertyType, &n)))
		r = n && d[0] == IconicState, XFree(d);
	hidden = XInternAtom(dpy, "_NET_WM_STATE_HIDDEN", False);
	if (!r && (d = (long *)prop(w, "_NET_WM_STATE", XA_ATOM, &n))) {
		for (i = 0; i < n; i++)
			r |= (Atom)d[i] == hidden;
		XFree(d);
	}
	return leave(r);
}

/* The deepest mapped window at the point. */
Window WindowFromPoint(POINT p)
{
	Window w, c;
	int x, y;
	if (!enter())
		return 0;
	for (w = root; XTranslateCoordinates(dpy, root, w, p.x, p.y, &x, &y, &c) && c; w = c)
		;
	return leave(1) ? w : 0;
}

/* GA_PARENT (1) gives the parent; GA_ROOT (2) and GA_ROOTOWNER (3) the top-level window. */
Window GetAncestor(Window w, unsigned int flags)
{
	Window r, p = 0, *kids;
	unsigned int n;
	if (!enter())
		return 0;
	if (flags == 1 && XQueryTree(dpy, w, &r, &p, &kids, &n) && kids)
		XFree(kids);
	else if (flags != 1 && (p = top(w)))
		p = client_of(p);
	return leave(1) ? p : 0;
}
