/*
 * Stand-in for the Windows desktop (user32 and kernel32) over an X display with an EWMH window
 * manager. Built as libuser32.so and libkernel32.so, which Mono finds for DllImport "user32" and
 * "kernel32", and linked -z nodelete: Mono unloads them at exit while their event thread still runs.
 * It exports only the calls that Taskposé and stubs/ make.
 *
 * A window is a client window of the root's _NET_CLIENT_LIST; a handle inside one (Mono's
 * Form.Handle is the client area in its top-level X window) counts as that window. Under Mono an
 * HDC is a libgdiplus GpGraphics pointer, and an HICON a libgdiplus bitmap.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/Xcomposite.h>
#include <X11/extensions/XRes.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct
{
	uint32_t cbSize;
	RECT rcWindow, rcClient;
	uint32_t dwStyle, dwExStyle, dwWindowStatus, cxWindowBorders, cyWindowBorders;
	uint16_t atomWindowType, wCreatorVersion;
} WINDOWINFO;
typedef void (*WINEVENTPROC)(int hook, uint32_t event, int hwnd, int idObject, int idChild, uint32_t thread, uint32_t time);
typedef BOOL (*WNDENUMPROC)(intptr_t hwnd, intptr_t lParam);

/* libgdiplus, which System.Drawing has already started */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
extern int GdipGetImageGraphicsContext(void *image, void **graphics);
extern int GdipCreateFromHDC(void *hdc, void **graphics);
extern int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int width, int height);
extern int GdipDeleteGraphics(void *graphics);
extern int GdipDisposeImage(void *image);
extern int GdipCloneImage(void *image, void **clone);
#define PixelFormat32bppARGB 0x0026200A

#define EVENT_SYSTEM_FOREGROUND 3
#define GWL_EXSTYLE -20
#define WS_EX_TOOLWINDOW 0x80
#define GW_OWNER 4
#define SW_RESTORE 9
#define WM_GETICON 0x007F
#define WM_HOTKEY 0x0312
#define MOD_ALT 1
#define MOD_CONTROL 2
#define MOD_SHIFT 4
#define MOD_WIN 8
#define VK_OEM_3 0xC0

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;          /* requests, under lock */
static Display *events;       /* the event thread's: root property changes and grabbed keys */
static Window root;
static int x_error;
static int (*previous_handler)(Display *, XErrorEvent *);

/* The foreground hook: changes are queued and reported on the thread that installed it. */
static WINEVENTPROC hook_proc;
static pthread_t hook_thread;
static Window last_foreground;
static Window pending[64];
static int pending_count;
static __thread int in_callback;

/* Hotkeys grabbed on the root */
static struct hotkey { Window hwnd; int id; KeyCode key; unsigned int mods; long lParam; } hotkeys[32];
static int hotkey_count;

/* One memory bitmap and its graphics per window, for GetWindowDC */
static struct window_dc { Window w; int width, height; void *bitmap, *graphics; } dcs[256];
static int dc_count, dc_evicted;

/* The program's own windows that the window manager took in skipping the taskbar: the forms with
 * ShowInTaskbar = false, which Windows gives a hidden owner for good. The manager drops the state
 * when such a window is hidden, and Mono does not set it again when it shows the window. */
static Window own_skipped[256];
static int own_skipped_count;

static int handle_error(Display *d, XErrorEvent *e)
{
	if (d == dpy || d == events)
	{
		x_error = e->error_code;
		return 0;
	}
	return previous_handler ? previous_handler(d, e) : 0;
}

static Atom atom(const char *name)
{
	return XInternAtom(dpy, name, False);
}

static void *event_loop(void *unused);
static void note_own_skipped(void);

/* Opens the displays on first use; call with lock held. */
static int connect_display(void)
{
	pthread_t thread;
	if (dpy)
		return 1;
	XInitThreads();
	dpy = XOpenDisplay(NULL);
	events = XOpenDisplay(NULL);
	if (!dpy || !events)
		return 0;
	previous_handler = XSetErrorHandler(handle_error);
	root = DefaultRootWindow(dpy);
	/* Keeps each top-level window's own pixels, even under the maximized overlay */
	XCompositeRedirectSubwindows(dpy, root, CompositeRedirectAutomatic);
	note_own_skipped();
	XSelectInput(events, DefaultRootWindow(events), PropertyChangeMask);
	XFlush(dpy);
	XFlush(events);
	pthread_create(&thread, NULL, event_loop, NULL);
	pthread_detach(thread);
	return 1;
}

/* A property of 32-bit items; the caller frees it. */
static unsigned long *get_longs(Window w, const char *name, Atom type, unsigned long *count)
{
	Atom actual;
	int format;
	unsigned long after;
	unsigned char *data = NULL;
	*count = 0;
	if (XGetWindowProperty(dpy, w, atom(name), 0, 0x7fffffff, False, type, &actual, &format, count, &after, &data) != Success || format != 32)
	{
		if (data)
			XFree(data);
		*count = 0;
		return NULL;
	}
	return (unsigned long *)data;
}

static Window active_window(Display *d)
{
	Atom actual;
	int format;
	unsigned long count, after;
	unsigned char *data = NULL;
	Window w = 0;
	if (XGetWindowProperty(d, DefaultRootWindow(d), XInternAtom(d, "_NET_ACTIVE_WINDOW", False), 0, 1, False, XA_WINDOW, &actual, &format, &count, &after, &data) == Success && data && count)
		w = *(unsigned long *)data;
	if (data)
		XFree(data);
	return w;
}

static int has_atom(Window w, const char *property, const char *value)
{
	unsigned long count, i;
	unsigned long *atoms = get_longs(w, property, XA_ATOM, &count);
	Atom wanted = atom(value);
	int found = 0;
	for (i = 0; i < count; i++)
		found |= atoms[i] == wanted;
	if (atoms)
		XFree(atoms);
	return found;
}

/* Call with lock held. */
static int skipped_before(Window w)
{
	int i;
	for (i = 0; i < own_skipped_count && own_skipped[i] != w; i++)
		;
	return i < own_skipped_count;
}

/* Whether this process made the window; call with lock held. */
static int own_window(Window w)
{
	XResClientIdSpec spec = { w, XRES_CLIENT_ID_PID_MASK };
	XResClientIdValue *ids;
	long count, i;
	int own = 0;
	if (XResQueryClientIds(dpy, 1, &spec, &count, &ids) != Success)
		return 0;
	for (i = 0; i < count; i++)
		own |= XResGetClientPid(&ids[i]) == getpid();
	XResClientIdsDestroy(count, ids);
	return own;
}

/* Notes the program's own managed windows that skip the taskbar; call with lock held. */
static void note_own_skipped(void)
{
	unsigned long count, i;
	unsigned long *clients = get_longs(root, "_NET_CLIENT_LIST", XA_WINDOW, &count);
	for (i = 0; i < count && own_skipped_count < 256; i++)
	{
		if (!skipped_before(clients[i]) && has_atom(clients[i], "_NET_WM_STATE", "_NET_WM_STATE_SKIP_TASKBAR") && own_window(clients[i]))
			own_skipped[own_skipped_count++] = clients[i];
	}
	if (clients)
		XFree(clients);
}

/* The client window that holds the handle, or 0; call with lock held. */
static Window client_of(intptr_t handle)
{
	unsigned long count, i;
	unsigned long *clients;
	Window w = (Window)handle, parent, top, *children;
	unsigned int n;
	if (!w)
		return 0;
	clients = get_longs(root, "_NET_CLIENT_LIST", XA_WINDOW, &count);
	while (w && w != root)
	{
		for (i = 0; i < count; i++)
		{
			if (clients[i] == w)
			{
				XFree(clients);
				return w;
			}
		}
		x_error = 0;
		if (!XQueryTree(dpy, w, &top, &parent, &children, &n) || x_error)
			break;
		if (children)
			XFree(children);
		w = parent;
	}
	if (clients)
		XFree(clients);
	return 0;
}

static void activate(Window w)
{
	XEvent e;
	memset(&e, 0, sizeof e);
	e.xclient.type = ClientMessage;
	e.xclient.window = w;
	e.xclient.message_type = atom("_NET_ACTIVE_WINDOW");
	e.xclient.format = 32;
	e.xclient.data.l[0] = 2; /* asked for by a pager, as a user's choice */
	e.xclient.data.l[1] = CurrentTime;
	XSendEvent(dpy, root, False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
	XFlush(dpy);
}

/* Reports the queued foreground changes, when this is the hook's thread and not its callback. */
static void report_foreground(void)
{
	Window w;
	struct timespec now;
	for (;;)
	{
		WINEVENTPROC proc;
		pthread_mutex_lock(&lock);
		proc = hook_proc;
		if (!proc || in_callback || !pthread_equal(pthread_self(), hook_thread) || !pending_count)
		{
			pthread_mutex_unlock(&lock);
			return;
		}
		w = pending[0];
		memmove(pending, pending + 1, --pending_count * sizeof *pending);
		pthread_mutex_unlock(&lock);
		clock_gettime(CLOCK_MONOTONIC, &now);
		in_callback = 1;
		proc(1, EVENT_SYSTEM_FOREGROUND, (int)w, 0, 0, 0, (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000));
		in_callback = 0;
	}
}

/* Queues a change of the foreground window; call with lock held. */
static void foreground_changed(Window w)
{
	if (!w || w == last_foreground)
		return;
	last_foreground = w;
	if (hook_proc && pending_count < 64)
		pending[pending_count++] = w;
}

/* Reads the event connection only under the lock, so that no other thread is in Xlib on it. */
static void *event_loop(void *unused)
{
	XEvent e;
	Atom active, post, clients;
	struct pollfd connection = { ConnectionNumber(events), POLLIN, 0 };
	pthread_mutex_lock(&lock);
	active = XInternAtom(events, "_NET_ACTIVE_WINDOW", False);
	post = XInternAtom(events, "_SWF_PostMessageAtom", False);
	clients = XInternAtom(events, "_NET_CLIENT_LIST", False);
	pthread_mutex_unlock(&lock);
	for (;;)
	{
		poll(&connection, 1, 100);
		pthread_mutex_lock(&lock);
		while (XPending(events))
		{
			XNextEvent(events, &e);
			if (e.type == PropertyNotify && e.xproperty.atom == active)
				foreground_changed(active_window(events));
			else if (e.type == PropertyNotify && e.xproperty.atom == clients)
				note_own_skipped();
			else if (e.type == KeyPress)
			{
				int i;
				unsigned int mods = e.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
				for (i = 0; i < hotkey_count; i++)
				{
					if (hotkeys[i].key == e.xkey.keycode && hotkeys[i].mods == mods)
					{
						/* Posted to the window as Mono's WinForms posts its own messages */
						XEvent m;
						memset(&m, 0, sizeof m);
						m.xclient.type = ClientMessage;
						m.xclient.window = hotkeys[i].hwnd;
						m.xclient.message_type = post;
						m.xclient.format = 32;
						m.xclient.data.l[0] = hotkeys[i].hwnd;
						m.xclient.data.l[1] = WM_HOTKEY;
						m.xclient.data.l[2] = hotkeys[i].id;
						m.xclient.data.l[3] = hotkeys[i].lParam;
						XSendEvent(events, hotkeys[i].hwnd, False, NoEventMask, &m);
						XFlush(events);
					}
				}
			}
		}
		pthread_mutex_unlock(&lock);
	}
	return unused;
}

/* Every exported call reports the pending foreground changes first, and takes the lock. */
#define ENTER() report_foreground(); pthread_mutex_lock(&lock); if (!connect_display()) { pthread_mutex_unlock(&lock); return 0; }
#define LEAVE(value) do { pthread_mutex_unlock(&lock); return (value); } while (0)

int SetWinEventHook(uint32_t eventMin, uint32_t eventMax, int hmod, WINEVENTPROC proc, int process, int thread, uint32_t flags)
{
	ENTER();
	if (eventMin > EVENT_SYSTEM_FOREGROUND || eventMax < EVENT_SYSTEM_FOREGROUND)
		LEAVE(0);
	hook_proc = proc;
	hook_thread = pthread_self();
	last_foreground = active_window(dpy);
	pending_count = 0;
	LEAVE(1);
}

BOOL UnhookWinEvent(int hook)
{
	ENTER();
	hook_proc = NULL;
	pending_count = 0;
	LEAVE(hook == 1);
}

BOOL EnumWindows(WNDENUMPROC proc, intptr_t lParam)
{
	unsigned long count, i;
	unsigned long *clients;
	ENTER();
	clients = get_longs(root, "_NET_CLIENT_LIST", XA_WINDOW, &count);
	pthread_mutex_unlock(&lock);
	for (i = 0; i < count && proc((intptr_t)clients[i], lParam); i++)
		;
	if (clients)
		XFree(clients);
	return 1;
}

/* The title in UTF-8: _NET_WM_NAME, else WM_NAME; the caller frees it. Call with lock held. */
static char *window_title(Window w)
{
	Atom actual;
	int format, n;
	unsigned long count, after;
	unsigned char *data = NULL;
	XTextProperty text;
	char **list;
	char *title = NULL;
	/* _NET_WM_NAME is UTF-8, whatever type a client labels it with */
	if (XGetWindowProperty(dpy, w, atom("_NET_WM_NAME"), 0, 0x7fffffff, False, AnyPropertyType, &actual, &format, &count, &after, &data) == Success && data && format == 8 && count)
		title = strndup((char *)data, count);
	if (data)
		XFree(data);
	if (!title && XGetWMName(dpy, w, &text))
	{
		if (Xutf8TextPropertyToTextList(dpy, &text, &list, &n) >= Success && n > 0)
		{
			title = strdup(list[0]);
			XFreeStringList(list);
		}
		XFree(text.value);
	}
	return title ? title : strdup("");
}

/* UTF-8 to UTF-16; writes at most max units (none when out is NULL) and gives the full length. */
static int utf16(const char *s, WCHAR *out, int max)
{
	const unsigned char *p = (const unsigned char *)s;
	int length = 0;
	while (*p)
	{
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- && (*p & 0xC0) == 0x80)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000)
		{
			if (out && length + 1 < max)
			{
				out[length] = 0xD800 + ((c - 0x10000) >> 10);
				out[length + 1] = 0xDC00 + ((c - 0x10000) & 0x3FF);
			}
			length += 2;
		}
		else
		{
			if (out && length < max)
				out[length] = c;
			length++;
		}
	}
	return length;
}

int GetWindowTextLengthW(intptr_t hwnd)
{
	Window w;
	char *title;
	int length;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	title = window_title(w);
	length = utf16(title, NULL, 0);
	free(title);
	LEAVE(length);
}

int GetWindowTextW(intptr_t hwnd, WCHAR *buffer, int max)
{
	Window w;
	char *title;
	int length;
	ENTER();
	if (max <= 0)
		LEAVE(0);
	buffer[0] = 0;
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	title = window_title(w);
	length = utf16(title, buffer, max - 1);
	free(title);
	if (length > max - 1)
		length = max - 1;
	buffer[length] = 0;
	LEAVE(length);
}

int64_t GetWindowLongPtrW(intptr_t hwnd, int index)
{
	Window w;
	int64_t style = 0;
	unsigned long count;
	unsigned long *types;
	ENTER();
	if (index != GWL_EXSTYLE || !(w = client_of(hwnd)))
		LEAVE(0);
	types = get_longs(w, "_NET_WM_WINDOW_TYPE", XA_ATOM, &count);
	if (has_atom(w, "_NET_WM_STATE", "_NET_WM_STATE_SKIP_TASKBAR") || skipped_before(w) || (count && types[0] != atom("_NET_WM_WINDOW_TYPE_NORMAL")))
		style |= WS_EX_TOOLWINDOW;
	if (types)
		XFree(types);
	LEAVE(style);
}

intptr_t GetParent(intptr_t hwnd)
{
	return 0;
}

intptr_t GetDesktopWindow(void)
{
	ENTER();
	LEAVE((intptr_t)root);
}

intptr_t GetWindow(intptr_t hwnd, int command)
{
	Window w, owner = 0;
	ENTER();
	if (command != GW_OWNER || !(w = client_of(hwnd)))
		LEAVE(0);
	if (!XGetTransientForHint(dpy, w, &owner))
		owner = 0;
	LEAVE((intptr_t)owner);
}

/* Call with lock held. */
static int iconic(Window w)
{
	unsigned long count;
	unsigned long *state = get_longs(w, "WM_STATE", atom("WM_STATE"), &count);
	int result = count && state[0] == IconicState;
	if (state)
		XFree(state);
	return result || has_atom(w, "_NET_WM_STATE", "_NET_WM_STATE_HIDDEN");
}

BOOL IsIconic(intptr_t hwnd)
{
	Window w;
	ENTER();
	w = client_of(hwnd);
	LEAVE(w && iconic(w));
}

BOOL IsWindowVisible(intptr_t hwnd)
{
	Window w;
	XWindowAttributes attributes;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	x_error = 0;
	if (XGetWindowAttributes(dpy, w, &attributes) && !x_error && attributes.map_state == IsViewable)
		LEAVE(1);
	LEAVE(iconic(w));
}

intptr_t GetForegroundWindow(void)
{
	ENTER();
	LEAVE((intptr_t)active_window(dpy));
}

BOOL SetForegroundWindow(intptr_t hwnd)
{
	Window w;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	activate(w);
	foreground_changed(w);
	pthread_mutex_unlock(&lock);
	report_foreground();
	return 1;
}

BOOL ShowWindowAsync(intptr_t hwnd, int command)
{
	Window w;
	ENTER();
	if (command != SW_RESTORE || !(w = client_of(hwnd)))
		LEAVE(0);
	XMapWindow(dpy, w);
	activate(w);
	LEAVE(1);
}

int RedrawWindow(intptr_t hwnd, void *rect, void *region, uint32_t flags)
{
	Window w;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	x_error = 0;
	XClearArea(dpy, w, 0, 0, 0, 0, True);
	XSync(dpy, False);
	LEAVE(!x_error);
}

/* The window's rectangle on the screen; call with lock held. */
static int window_rect(Window w, RECT *rect, XWindowAttributes *attributes)
{
	Window child;
	int x, y;
	x_error = 0;
	if (!XGetWindowAttributes(dpy, w, attributes) || x_error)
		return 0;
	XTranslateCoordinates(dpy, w, root, 0, 0, &x, &y, &child);
	rect->left = x;
	rect->top = y;
	rect->right = x + attributes->width;
	rect->bottom = y + attributes->height;
	return !x_error;
}

BOOL GetWindowRect(intptr_t hwnd, RECT *rect)
{
	Window w;
	XWindowAttributes attributes;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	LEAVE(window_rect(w, rect, &attributes));
}

BOOL GetWindowInfo(intptr_t hwnd, WINDOWINFO *info)
{
	Window w;
	XWindowAttributes attributes;
	ENTER();
	if (!(w = client_of(hwnd)) || !window_rect(w, &info->rcWindow, &attributes))
		LEAVE(0);
	info->rcClient = info->rcWindow;
	LEAVE(1);
}

void *GetWindowDC(intptr_t hwnd)
{
	Window w;
	RECT rect;
	XWindowAttributes attributes;
	int i;
	ENTER();
	if (!(w = client_of(hwnd)) || !window_rect(w, &rect, &attributes))
		LEAVE(NULL);
	for (i = 0; i < dc_count && dcs[i].w != w; i++)
		;
	if (i == 256)
		i = dc_evicted++ % 256;
	if (i < dc_count && (dcs[i].w != w || dcs[i].width != attributes.width || dcs[i].height != attributes.height))
	{
		GdipDeleteGraphics(dcs[i].graphics);
		GdipDisposeImage(dcs[i].bitmap);
		dcs[i].graphics = NULL;
	}
	if (i == dc_count)
		dcs[dc_count++].graphics = NULL;
	if (!dcs[i].graphics)
	{
		dcs[i].w = w;
		dcs[i].width = attributes.width;
		dcs[i].height = attributes.height;
		GdipCreateBitmapFromScan0(attributes.width, attributes.height, 0, PixelFormat32bppARGB, NULL, &dcs[i].bitmap);
		GdipGetImageGraphicsContext(dcs[i].bitmap, &dcs[i].graphics);
	}
	LEAVE(dcs[i].graphics);
}

/* The window keeps its memory DC for the next capture, as a window with a DC of its own does on
 * Windows; released is a DC that GetWindowDC gave for the window. */
int ReleaseDC(intptr_t hwnd, void *hdc)
{
	Window w;
	int i;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	for (i = 0; i < dc_count && (dcs[i].w != w || dcs[i].graphics != hdc); i++)
		;
	LEAVE(i < dc_count);
}

BOOL PrintWindow(intptr_t hwnd, void *hdc, uint32_t flags)
{
	Window w;
	XWindowAttributes attributes;
	XImage *image;
	void *bitmap = NULL, *graphics = NULL;
	uint32_t *pixels;
	int x, y;
	ENTER();
	if (!(w = client_of(hwnd)))
		LEAVE(0);
	x_error = 0;
	if (!XGetWindowAttributes(dpy, w, &attributes) || x_error || attributes.map_state != IsViewable)
		LEAVE(0);
	image = XGetImage(dpy, w, 0, 0, attributes.width, attributes.height, AllPlanes, ZPixmap);
	if (!image)
		LEAVE(0);
	if (image->bits_per_pixel != 32 || !(pixels = malloc(4 * image->width * image->height)))
	{
		XDestroyImage(image);
		LEAVE(0);
	}
	for (y = 0; y < image->height; y++)
		for (x = 0; x < image->width; x++)
			pixels[y * image->width + x] = *(uint32_t *)(image->data + y * image->bytes_per_line + 4 * x) | 0xFF000000;
	/* The graphics behind hdc is busy while its DC is out, so a second one draws on its bitmap */
	if (GdipCreateBitmapFromScan0(image->width, image->height, 4 * image->width, PixelFormat32bppARGB, (unsigned char *)pixels, &bitmap) == 0
		&& GdipCreateFromHDC(hdc, &graphics) == 0)
		GdipDrawImageRectI(graphics, bitmap, 0, 0, image->width, image->height);
	if (graphics)
		GdipDeleteGraphics(graphics);
	if (bitmap)
		GdipDisposeImage(bitmap);
	free(pixels);
	XDestroyImage(image);
	LEAVE(graphics != NULL);
}

/* WM_GETICON: the window's _NET_WM_ICON nearest to 32 pixels, as a libgdiplus bitmap. */
intptr_t SendMessageW(intptr_t hwnd, uint32_t message, intptr_t wParam, intptr_t lParam)
{
	Window w;
	unsigned long count, i, best = 0, size, width, height;
	unsigned long *icons;
	uint32_t *pixels;
	void *bitmap = NULL, *copy = NULL;
	ENTER();
	if (message != WM_GETICON || !(w = client_of(hwnd)))
		LEAVE(0);
	icons = get_longs(w, "_NET_WM_ICON", XA_CARDINAL, &count);
	for (i = 0, size = 0; i + 2 <= count && icons[i] && icons[i + 1] && i + 2 + icons[i] * icons[i + 1] <= count; i += 2 + icons[i] * icons[i + 1])
	{
		if (!size || labs((long)icons[i] - 32) < labs((long)size - 32))
		{
			size = icons[i];
			best = i;
		}
	}
	if (!size || !(pixels = malloc(4 * icons[best] * icons[best + 1])))
	{
		if (icons)
			XFree(icons);
		LEAVE(0);
	}
	width = icons[best];
	height = icons[best + 1];
	for (i = 0; i < width * height; i++)
		pixels[i] = (uint32_t)icons[best + 2 + i];
	if (GdipCreateBitmapFromScan0(width, height, 4 * width, PixelFormat32bppARGB, (unsigned char *)pixels, &bitmap) == 0)
	{
		GdipCloneImage(bitmap, &copy);
		GdipDisposeImage(bitmap);
	}
	free(pixels);
	XFree(icons);
	LEAVE((intptr_t)copy);
}

static KeySym key_of(int vk)
{
	if (vk == VK_OEM_3)
		return XK_grave;
	if (vk >= 'A' && vk <= 'Z')
		return XK_a + vk - 'A';
	if (vk >= '0' && vk <= '9')
		return XK_0 + vk - '0';
	return NoSymbol;
}

static unsigned int mask_of(int modifiers)
{
	return (modifiers & MOD_ALT ? Mod1Mask : 0) | (modifiers & MOD_CONTROL ? ControlMask : 0)
		| (modifiers & MOD_SHIFT ? ShiftMask : 0) | (modifiers & MOD_WIN ? Mod4Mask : 0);
}

/* Grabs or releases the key under every NumLock and CapsLock state; call with lock held. */
static void grab(struct hotkey *h, int on)
{
	static const unsigned int locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
	Window r = DefaultRootWindow(events);
	int i;
	for (i = 0; i < 4; i++)
	{
		if (on)
			XGrabKey(events, h->key, h->mods | locks[i], r, False, GrabModeAsync, GrabModeAsync);
		else
			XUngrabKey(events, h->key, h->mods | locks[i], r);
	}
}

BOOL RegisterHotKey(intptr_t hwnd, int id, unsigned int modifiers, unsigned int vk)
{
	struct hotkey *h;
	KeySym sym = key_of(vk);
	ENTER();
	if (sym == NoSymbol || hotkey_count == 32)
		LEAVE(0);
	h = &hotkeys[hotkey_count];
	h->hwnd = hwnd;
	h->id = id;
	h->key = XKeysymToKeycode(events, sym);
	h->mods = mask_of(modifiers);
	h->lParam = (long)vk << 16 | modifiers;
	x_error = 0;
	grab(h, 1);
	XSync(events, False);
	if (!h->key || x_error)
	{
		grab(h, 0);
		XSync(events, False);
		LEAVE(0);
	}
	hotkey_count++;
	LEAVE(1);
}

BOOL UnregisterHotKey(intptr_t hwnd, int id)
{
	int i;
	ENTER();
	for (i = 0; i < hotkey_count; i++)
	{
		if (hotkeys[i].hwnd == (Window)hwnd && hotkeys[i].id == id)
		{
			grab(&hotkeys[i], 0);
			XSync(events, False);
			hotkeys[i] = hotkeys[--hotkey_count];
			LEAVE(1);
		}
	}
	LEAVE(0);
}

/* kernel32: the global atom table, atoms numbered from 0xC000 */
static struct { char *name; int references; } atoms[0x4000];

uint16_t GlobalAddAtom(const char *name)
{
	int i, slot = -1;
	uint16_t result = 0;
	pthread_mutex_lock(&lock);
	for (i = 0; i < 0x4000 && !result; i++)
	{
		if (atoms[i].name && strcmp(atoms[i].name, name) == 0)
		{
			atoms[i].references++;
			result = 0xC000 + i;
		}
		else if (!atoms[i].name && slot < 0)
			slot = i;
	}
	if (!result && slot >= 0 && (atoms[slot].name = strdup(name)))
	{
		atoms[slot].references = 1;
		result = 0xC000 + slot;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

uint16_t GlobalDeleteAtom(uint16_t nAtom)
{
	int i = nAtom - 0xC000;
	pthread_mutex_lock(&lock);
	if (i >= 0 && i < 0x4000 && atoms[i].name && --atoms[i].references == 0)
	{
		free(atoms[i].name);
		atoms[i].name = NULL;
	}
	pthread_mutex_unlock(&lock);
	return 0;
}
