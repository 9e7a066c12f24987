/* Stand-in for User32.dll's GetForegroundWindow, the one export 001's ForegroundWindow imports
 * to own the warning dialogs it shows (TEM, keyboard and mouse). Under Mono the windows are X11
 * windows, so the foreground window is the one holding the input focus on the display named by
 * DISPLAY; with no display there is none and the answer is 0, as Windows answers when no window
 * is in the foreground. libX11 is opened at run time, so the stand-in builds without its headers.
 * Built by the AE loadin's project as libUser32.so; Obvilix.Console.MMC.AntiExecutable.dll.config
 * maps the import to it. */
#include <dlfcn.h>
#include <stddef.h>

typedef void *(*open_display_fn)(const char *);
typedef int (*get_input_focus_fn)(void *, unsigned long *, int *);

void *GetForegroundWindow(void)
{
    static void *display;
    static get_input_focus_fn get_input_focus;
    unsigned long focus = 0;
    int revert;

    if (display == NULL)
    {
        void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
        open_display_fn open_display;
        if (x11 == NULL)
            return NULL;
        open_display = (open_display_fn)dlsym(x11, "XOpenDisplay");
        get_input_focus = (get_input_focus_fn)dlsym(x11, "XGetInputFocus");
        if (open_display == NULL || get_input_focus == NULL || (display = open_display(NULL)) == NULL)
            return NULL;
    }
    get_input_focus(display, &focus, &revert);
    /* None (0) and PointerRoot (1) name no window. */
    return focus > 1 ? (void *)focus : NULL;
}
