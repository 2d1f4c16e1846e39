/*
 * Stand-in for the three user32.dll calls of the Windows clipboard viewer chain that the Japanese
 * Tool makes (SetClipboardViewer, ChangeClipboardChain, SendMessage), which Mono does not have.
 * Built into libuser32.so; JapaneseTool.exe.config maps user32.dll to it. It watches the X
 * display's CLIPBOARD selection with XFixes, on a connection and thread of its own, and on each
 * change posts WM_DRAWCLIPBOARD to the viewer window through Mono's X11 driver, as Windows does.
 */
#include <X11/Xlib.h>
#include <X11/extensions/Xfixes.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

#define WM_DRAWCLIPBOARD 0x308

static Display *display;
static Window viewer;
static Window stop_window;
static pthread_t watcher;
static int watching;

/* Posts a message to a window as Mono's X11 driver posts one: a ClientMessage of type
   "_SWF_PostMessageAtom" holding window, message, wParam and lParam. */
static void post_message(Window window, long message)
{
	XEvent event = {0};
	event.xclient.type = ClientMessage;
	event.xclient.display = display;
	event.xclient.window = window;
	event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = window;
	event.xclient.data.l[1] = message;
	XSendEvent(display, window, False, NoEventMask, &event);
	XFlush(display);
}

static void *watch(void *unused)
{
	int event_base, error_base;
	XEvent event;
	XFixesQueryExtension(display, &event_base, &error_base);
	XFixesSelectSelectionInput(display, DefaultRootWindow(display), XInternAtom(display, "CLIPBOARD", False),
		XFixesSetSelectionOwnerNotifyMask);
	XSelectInput(display, stop_window, StructureNotifyMask);
	XFlush(display);
	for (;;) {
		XNextEvent(display, &event);
		if (event.type == event_base + XFixesSelectionNotify)
			post_message(viewer, WM_DRAWCLIPBOARD);
		else if (event.type == DestroyNotify)
			return NULL;
	}
}

void *SetClipboardViewer(void *window)
{
	if (watching)
		return NULL;
	display = XOpenDisplay(NULL);
	if (display == NULL)
		return NULL;
	viewer = (Window)(uintptr_t)window;
	stop_window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 1, 1, 0, 0, 0);
	watching = pthread_create(&watcher, NULL, watch, NULL) == 0;
	return NULL;
}

int ChangeClipboardChain(void *window, void *next)
{
	if (watching) {
		/* Destroying the helper window from another connection ends the watching thread. */
		Display *other = XOpenDisplay(NULL);
		if (other != NULL) {
			XDestroyWindow(other, stop_window);
			XCloseDisplay(other);
		}
		pthread_join(watcher, NULL);
		XCloseDisplay(display);
		watching = 0;
	}
	return 1;
}

void *SendMessage(void *window, int message, void *wparam, void *lparam)
{
	return NULL;
}
