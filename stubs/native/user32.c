/* Stand-in for user32.dll's GetForegroundWindow (Mono maps user32.dll to a library without it):
   the X window that has the input focus on the display, or NULL without one. */
#include <X11/Xlib.h>
#include <stdint.h>

void *GetForegroundWindow(void)
{
    Window focus = None;
    int revert;
    Display *display = XOpenDisplay(NULL);
    if (!display) return NULL;
    XGetInputFocus(display, &focus, &revert);
    XCloseDisplay(display);
    return focus == None || focus == PointerRoot ? NULL : (void *)(uintptr_t)focus;
}
