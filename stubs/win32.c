/*
 * Stand-in, not Windows: the user32, kernel32, Magnification and Wintrust calls that the program
 * declares, answered on an X display for Mono's Windows Forms (a window handle is an X window id).
 * Built by the Makefile as stubs/bin/libwin32.so; Mono reaches it as libuser32.so,
 * libMagnification.so and libWintrust.so (links to it), and, since Mono looks up kernel32 imports
 * in its own process, through LD_PRELOAD. What X does not hold (styles, layered attributes,
 * magnifier state, event hooks) is kept by handle. It renders no magnified pixels.
 */
#define _GNU_SOURCE
#include <X11/Xatom.h>
#include <X11/Xlib.h>
#include <dlfcn.h>
#include <malloc.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t BOOL;
typedef uint32_t UINT;
typedef void *HWND;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { UINT length, flags, showCmd; POINT min, max; RECT normal; } WINDOWPLACEMENT;
typedef void (*WINEVENTPROC)(HWND hook, UINT event, HWND hwnd, int32_t object, int32_t child, UINT thread, UINT time);

#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)
#define WS_VISIBLE 0x10000000
#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
#define SWP_NOZORDER 0x4
#define SWP_SHOWWINDOW 0x40
#define HWND_BROADCAST 0xffff
#define EVENT_SYSTEM_FOREGROUND 3

/* What the stand-in keeps of a window. */
typedef struct {
	Window id;
	int32_t style, exstyle;
	BOOL layered;
	UINT key, layeredFlags;
	unsigned char alpha;
	BOOL made;
	float effect[25], transform[9];
	RECT source;
} Entry;

typedef struct { UINT min, max; WINEVENTPROC proc; BOOL live; } Hook;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Display *dpy;
static int xerror;
static XErrorHandler chained;
static Entry *entries;
static size_t entryCount;
static Hook *hooks;
static size_t hookCount;
static BOOL magReady;

/* Errors of the stand-in's own connection are noted, not fatal; others go to whoever had the handler. */
static int onError(Display *display, XErrorEvent *event)
{
	if (display == dpy) {
		xerror = event->error_code;
		return 0;
	}
	return chained ? chained(display, event) : 0;
}

static Display *enter(void)
{
	pthread_mutex_lock(&lock);
	if (!dpy)
		dpy = XOpenDisplay(NULL);
	XErrorHandler previous = XSetErrorHandler(onError);
	if (previous != onError)
		chained = previous;
	xerror = 0;
	return dpy;
}

static void leave(void) { pthread_mutex_unlock(&lock); }

/* Whether the requests since enter() went through. */
static BOOL done(void)
{
	XSync(dpy, False);
	return xerror == 0;
}

static Window win(HWND hwnd) { return (Window)(uintptr_t)hwnd; }

static Entry *find(Window id, BOOL create)
{
	for (size_t i = 0; i < entryCount; i++)
		if (entries[i].id == id)
			return &entries[i];
	if (!create)
		return NULL;
	entries = realloc(entries, (entryCount + 1) * sizeof(Entry));
	Entry *entry = &entries[entryCount++];
	memset(entry, 0, sizeof(Entry));
	entry->id = id;
	for (int i = 0; i < 5; i++)
		entry->effect[i * 6] = 1;
	return entry;
}

static char *utf8(const uint16_t *text)
{
	if (!text)
		return NULL;
	size_t length = 0;
	while (text[length])
		length++;
	char *result = malloc(length * 3 + 1), *out = result;
	for (size_t i = 0; i < length; i++) {
		uint32_t c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (c < 0x80) {
			*out++ = c;
		} else if (c < 0x800) {
			*out++ = 0xC0 | c >> 6;
			*out++ = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			*out++ = 0xE0 | c >> 12;
			*out++ = 0x80 | (c >> 6 & 0x3F);
			*out++ = 0x80 | (c & 0x3F);
		} else {
			*out++ = 0xF0 | c >> 18;
			*out++ = 0x80 | (c >> 12 & 0x3F);
			*out++ = 0x80 | (c >> 6 & 0x3F);
			*out++ = 0x80 | (c & 0x3F);
		}
	}
	*out = 0;
	return result;
}

static Window parentOf(Window w)
{
	Window root, parent = 0, *children = NULL;
	unsigned int n;
	if (XQueryTree(dpy, w, &root, &parent, &children, &n) && children)
		XFree(children);
	return parent;
}

/* A top-level window's handle is Mono's client window; the frame around it stands for the whole window. */
static Window frameOf(Window w)
{
	Window parent = parentOf(w);
	if (parent && parent != DefaultRootWindow(dpy) && parentOf(parent) == DefaultRootWindow(dpy))
		return parent;
	return w;
}

static BOOL screenRect(Window w, RECT *rect)
{
	XWindowAttributes attributes;
	Window child;
	int x, y;
	if (!XGetWindowAttributes(dpy, w, &attributes) ||
		!XTranslateCoordinates(dpy, w, DefaultRootWindow(dpy), 0, 0, &x, &y, &child))
		return 0;
	rect->left = x;
	rect->top = y;
	rect->right = x + attributes.width;
	rect->bottom = y + attributes.height;
	return 1;
}

static BOOL viewable(Window w)
{
	XWindowAttributes attributes;
	return XGetWindowAttributes(dpy, w, &attributes) && attributes.map_state == IsViewable;
}

/* ---- user32 ---- */

int32_t GetWindowLong(HWND hwnd, int32_t index)
{
	int32_t value = 0;
	if (enter()) {
		Entry *entry = find(win(hwnd), 0);
		if (index == GWL_STYLE)
			value = ((entry ? entry->style : 0) & ~WS_VISIBLE) | (viewable(win(hwnd)) ? WS_VISIBLE : 0);
		else if (index == GWL_EXSTYLE && entry)
			value = entry->exstyle;
	}
	leave();
	return value;
}

int32_t SetWindowLong(HWND hwnd, int32_t index, int32_t value)
{
	int32_t old = GetWindowLong(hwnd, index);
	if (enter() && (index == GWL_STYLE || index == GWL_EXSTYLE)) {
		Entry *entry = find(win(hwnd), 1);
		*(index == GWL_STYLE ? &entry->style : &entry->exstyle) = value;
	}
	leave();
	return old;
}

BOOL IsWindowVisible(HWND hwnd)
{
	return (GetWindowLong(hwnd, GWL_STYLE) & WS_VISIBLE) != 0;
}

BOOL GetClientRect(HWND hwnd, RECT *rect)
{
	BOOL result = 0;
	XWindowAttributes attributes;
	if (enter() && XGetWindowAttributes(dpy, win(hwnd), &attributes)) {
		rect->left = rect->top = 0;
		rect->right = attributes.width;
		rect->bottom = attributes.height;
		result = 1;
	}
	leave();
	return result;
}

BOOL GetWindowRect(HWND hwnd, RECT *rect)
{
	BOOL result = enter() && screenRect(frameOf(win(hwnd)), rect);
	leave();
	return result;
}

BOOL ClientToScreen(HWND hwnd, POINT *point)
{
	BOOL result = 0;
	Window child;
	int x, y;
	if (enter() && XTranslateCoordinates(dpy, win(hwnd), DefaultRootWindow(dpy), point->x, point->y, &x, &y, &child)) {
		point->x = x;
		point->y = y;
		result = 1;
	}
	leave();
	return result;
}

BOOL GetWindowPlacement(HWND hwnd, WINDOWPLACEMENT *placement)
{
	BOOL result = 0;
	if (enter() && screenRect(frameOf(win(hwnd)), &placement->normal)) {
		placement->flags = 0;
		placement->showCmd = viewable(win(hwnd)) ? 1 : 0;
		placement->min.x = placement->min.y = placement->max.x = placement->max.y = -1;
		result = 1;
	}
	leave();
	return result;
}

BOOL SetWindowPos(HWND hwnd, HWND after, int32_t x, int32_t y, int32_t cx, int32_t cy, UINT flags)
{
	BOOL result = 0;
	if (enter()) {
		Window w = frameOf(win(hwnd));
		if (!(flags & SWP_NOMOVE))
			XMoveWindow(dpy, w, x, y);
		if (!(flags & SWP_NOSIZE))
			XResizeWindow(dpy, w, cx > 0 ? cx : 1, cy > 0 ? cy : 1);
		if (!(flags & SWP_NOZORDER) && ((intptr_t)after == 0 || (intptr_t)after == -1))
			XRaiseWindow(dpy, w);
		if (flags & SWP_SHOWWINDOW) {
			XMapWindow(dpy, win(hwnd));
			XMapWindow(dpy, w);
		}
		result = done();
	}
	leave();
	return result;
}

BOOL InvalidateRect(HWND hwnd, const RECT *rect, BOOL erase)
{
	BOOL result = 0;
	if (enter()) {
		XClearArea(dpy, win(hwnd), 0, 0, 0, 0, True);
		result = done();
	}
	leave();
	return result;
}

BOOL GetCursorPos(POINT *point)
{
	BOOL result = 0;
	Window root, child;
	int x, y, childX, childY;
	unsigned int mask;
	if (enter() && XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &x, &y, &childX, &childY, &mask)) {
		point->x = x;
		point->y = y;
		result = 1;
	}
	leave();
	return result;
}

int32_t GetSystemMetrics(int32_t index)
{
	int32_t value = 0;
	if (enter() && (index == 0 || index == 1))
		value = index == 0 ? DisplayWidth(dpy, DefaultScreen(dpy)) : DisplayHeight(dpy, DefaultScreen(dpy));
	leave();
	return value;
}

HWND CreateWindowExW(UINT exStyle, const uint16_t *className, const uint16_t *windowName, UINT style,
	int32_t x, int32_t y, int32_t width, int32_t height, HWND parent, void *menu, void *instance, void *param)
{
	Window w = 0;
	if (enter()) {
		w = XCreateSimpleWindow(dpy, parent ? win(parent) : DefaultRootWindow(dpy), x, y,
			width > 0 ? width : 1, height > 0 ? height : 1, 0, 0, 0);
		char *name = utf8(windowName);
		if (name)
			XStoreName(dpy, w, name);
		free(name);
		if (style & WS_VISIBLE)
			XMapWindow(dpy, w);
		if (done()) {
			Entry *entry = find(w, 1);
			entry->style = style;
			entry->exstyle = exStyle;
			entry->made = 1;
		} else {
			w = 0;
		}
	}
	leave();
	return (HWND)(uintptr_t)w;
}

void DisableProcessWindowsGhosting(void) {}

BOOL ChangeWindowMessageFilterEx(HWND hwnd, UINT message, UINT action, void *filter) { return 1; }

BOOL SetLayeredWindowAttributes(HWND hwnd, UINT key, unsigned char alpha, UINT flags)
{
	XWindowAttributes attributes;
	BOOL result = 0;
	if (enter() && XGetWindowAttributes(dpy, win(hwnd), &attributes)) {
		Entry *entry = find(win(hwnd), 1);
		entry->layered = 1;
		entry->key = key;
		entry->alpha = alpha;
		entry->layeredFlags = flags;
		result = 1;
	}
	leave();
	return result;
}

BOOL GetLayeredWindowAttributes(HWND hwnd, UINT *key, unsigned char *alpha, UINT *flags)
{
	enter();
	Entry *entry = find(win(hwnd), 0);
	BOOL result = entry && entry->layered;
	if (result) {
		*key = entry->key;
		*alpha = entry->alpha;
		*flags = entry->layeredFlags;
	}
	leave();
	return result;
}

UINT RegisterWindowMessageW(const uint16_t *name)
{
	UINT message = 0;
	char *text = utf8(name);
	if (enter() && text && *text)
		message = 0xC000 + (UINT)XInternAtom(dpy, text, False);
	leave();
	free(text);
	return message;
}

static void post(Window w, UINT message, intptr_t wParam, intptr_t lParam)
{
	XEvent event;
	memset(&event, 0, sizeof(event));
	event.xclient.type = ClientMessage;
	event.xclient.window = w;
	event.xclient.message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = (long)w;
	event.xclient.data.l[1] = (long)message;
	event.xclient.data.l[2] = (long)wParam;
	event.xclient.data.l[3] = (long)lParam;
	XSendEvent(dpy, w, False, NoEventMask, &event);
}

static void postTree(Window w, UINT message, intptr_t wParam, intptr_t lParam)
{
	Window root, parent, *children = NULL;
	unsigned int n = 0;
	if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
		return;
	for (unsigned int i = 0; i < n; i++) {
		post(children[i], message, wParam, lParam);
		postTree(children[i], message, wParam, lParam);
	}
	if (children)
		XFree(children);
}

BOOL PostMessageW(HWND hwnd, UINT message, intptr_t wParam, intptr_t lParam)
{
	BOOL result = 0;
	if (enter()) {
		if ((uintptr_t)hwnd == HWND_BROADCAST) {
			postTree(DefaultRootWindow(dpy), message, wParam, lParam);
			XSync(dpy, False);
			result = 1;
		} else {
			post(win(hwnd), message, wParam, lParam);
			result = done();
		}
	}
	leave();
	return result;
}

/* X has no reply to a message: it is posted, and the answer is 0. */
int32_t SendMessageW(HWND hwnd, UINT message, intptr_t wParam, intptr_t lParam)
{
	PostMessageW(hwnd, message, wParam, lParam);
	return 0;
}

/* The window whose title (WM_NAME) is the one asked for, breadth first from the root and each level from
 * the top of the stacking order, as Windows looks from the top of the Z order; X has no class names. */
HWND FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
	Window found = 0;
	char *title = utf8(windowName);
	if (enter()) {
		size_t head = 0, tail = 1, size = 64;
		Window *queue = malloc(size * sizeof(Window));
		queue[0] = DefaultRootWindow(dpy);
		while (head < tail && !found) {
			Window w = queue[head++], root, parent, *children = NULL;
			unsigned int n = 0;
			if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
				continue;
			for (unsigned int i = n; i-- > 0 && !found;) {
				Atom type;
				int format;
				unsigned long items, after;
				unsigned char *name = NULL;
				if (XGetWindowProperty(dpy, children[i], XA_WM_NAME, 0, 1024, False, AnyPropertyType,
					&type, &format, &items, &after, &name) == Success && type != None &&
					(!title || (strlen(title) == items && memcmp(title, name, items) == 0)))
					found = children[i];
				if (name)
					XFree(name);
				if (tail == size)
					queue = realloc(queue, (size *= 2) * sizeof(Window));
				queue[tail++] = children[i];
			}
			if (children)
				XFree(children);
		}
		free(queue);
		if (found && parentOf(found) == DefaultRootWindow(dpy)) {
			Window root, parent, *children = NULL;
			unsigned int n = 0;
			if (XQueryTree(dpy, found, &root, &parent, &children, &n) && n > 0)
				found = children[0];
			if (children)
				XFree(children);
		}
	}
	leave();
	free(title);
	return (HWND)(uintptr_t)found;
}

HWND SetWinEventHook(UINT eventMin, UINT eventMax, void *module, WINEVENTPROC proc, UINT process, UINT thread, UINT flags)
{
	enter();
	hooks = realloc(hooks, (hookCount + 1) * sizeof(Hook));
	hooks[hookCount] = (Hook){ eventMin, eventMax, proc, 1 };
	HWND handle = (HWND)(uintptr_t)++hookCount;
	leave();
	return handle;
}

BOOL UnhookWinEvent(HWND hook)
{
	enter();
	size_t index = (uintptr_t)hook - 1;
	BOOL result = index < hookCount && hooks[index].live;
	if (result)
		hooks[index].live = 0;
	leave();
	return result;
}

/* Gives the window the input focus, then calls each hook on EVENT_SYSTEM_FOREGROUND with it. */
BOOL SetForegroundWindow(HWND hwnd)
{
	XWindowAttributes attributes;
	if (!enter() || !XGetWindowAttributes(dpy, win(hwnd), &attributes)) {
		leave();
		return 0;
	}
	if (attributes.map_state == IsViewable) {
		XSetInputFocus(dpy, win(hwnd), RevertToParent, CurrentTime);
		done();
	}
	size_t count = 0, *called = malloc((hookCount + 1) * sizeof(size_t));
	Hook *copy = malloc((hookCount + 1) * sizeof(Hook));
	memcpy(copy, hooks, hookCount * sizeof(Hook));
	for (size_t i = 0; i < hookCount; i++)
		if (hooks[i].live && hooks[i].min <= EVENT_SYSTEM_FOREGROUND && EVENT_SYSTEM_FOREGROUND <= hooks[i].max)
			called[count++] = i;
	leave();
	for (size_t i = 0; i < count; i++)
		copy[called[i]].proc((HWND)(uintptr_t)(called[i] + 1), EVENT_SYSTEM_FOREGROUND, hwnd, 0, 0, 0, 0);
	free(called);
	free(copy);
	return 1;
}

/* ---- Magnification: kept for windows that CreateWindowEx made, after MagInitialize ---- */

BOOL MagInitialize(void)
{
	enter();
	magReady = 1;
	leave();
	return 1;
}

BOOL MagUninitialize(void)
{
	enter();
	magReady = 0;
	leave();
	return 1;
}

/* Sets or gets one part of the state kept for a magnifier window. */
static BOOL magnifierState(HWND hwnd, size_t offset, size_t size, const void *set, void *get)
{
	enter();
	Entry *entry = magReady ? find(win(hwnd), 0) : NULL;
	BOOL result = entry && entry->made;
	if (result && set)
		memcpy((char *)entry + offset, set, size);
	if (result && get)
		memcpy(get, (char *)entry + offset, size);
	leave();
	return result;
}

BOOL MagSetColorEffect(HWND hwnd, const float *effect)
{
	return magnifierState(hwnd, offsetof(Entry, effect), sizeof(float[25]), effect, NULL);
}

BOOL MagGetColorEffect(HWND hwnd, float *effect)
{
	return magnifierState(hwnd, offsetof(Entry, effect), sizeof(float[25]), NULL, effect);
}

BOOL MagSetWindowTransform(HWND hwnd, const float *transform)
{
	return magnifierState(hwnd, offsetof(Entry, transform), sizeof(float[9]), transform, NULL);
}

BOOL MagSetWindowSource(HWND hwnd, RECT source)
{
	return magnifierState(hwnd, offsetof(Entry, source), sizeof(RECT), &source, NULL);
}

/* ---- kernel32 ---- */

void *GetModuleHandleW(const uint16_t *name)
{
	return name ? NULL : dlopen(NULL, RTLD_LAZY);
}

size_t LocalSize(void *memory)
{
	return malloc_usable_size(memory);
}

/* ---- Wintrust: no trusted roots here, so a signed PE file is untrusted and an unsigned one unsigned ---- */

typedef struct { UINT size; const char *path; void *file; void *subject; } WINTRUST_FILE_INFO;
typedef struct {
	UINT size;
	void *policyData, *clientData;
	UINT uiChoice, revocationChecks, unionChoice;
	WINTRUST_FILE_INFO *file;
} WINTRUST_DATA;

#define TRUST_E_NOSIGNATURE 0x800B0100
#define CERT_E_UNTRUSTEDROOT 0x800B0109
#define CRYPT_E_FILE_ERROR 0x80092003

static uint32_t readLittle(FILE *f, long offset, int bytes)
{
	unsigned char buffer[4] = { 0 };
	if (fseek(f, offset, SEEK_SET) != 0 || fread(buffer, 1, bytes, f) != (size_t)bytes)
		return 0;
	return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | (uint32_t)buffer[3] << 24;
}

int32_t WinVerifyTrust(HWND hwnd, void *action, WINTRUST_DATA *data)
{
	FILE *f = data && data->file && data->file->path ? fopen(data->file->path, "rb") : NULL;
	if (!f)
		return (int32_t)CRYPT_E_FILE_ERROR;
	uint32_t result = TRUST_E_NOSIGNATURE;
	if (readLittle(f, 0, 2) == 0x5A4D) {
		long pe = readLittle(f, 0x3C, 4);
		long optional = pe + 24;
		uint32_t magic = readLittle(f, optional, 2);
		if (readLittle(f, pe, 4) == 0x4550 && (magic == 0x10B || magic == 0x20B)) {
			long directories = optional + (magic == 0x10B ? 96 : 112);
			/* the certificate table is data directory 4 */
			if (readLittle(f, directories - 4, 4) > 4 && readLittle(f, directories + 4 * 8 + 4, 4) != 0)
				result = CERT_E_UNTRUSTEDROOT;
		}
	}
	fclose(f);
	return (int32_t)result;
}
