/*
 * Stand-in for Windows' user32.dll on Linux under Mono: the two calls QuaneVex.SendFile makes.
 * FindWindow looks the title up in the X11 window tree; PostMessage hands the message to Mono's
 * own System.Windows.Forms message queue (XplatUI.PostMessage) through the embedding API that
 * the mono executable exports, so lParam keeps its full 64-bit pointer.
 * Build: gcc -shared -fPIC -o libuser32.so user32.c -lX11 -ldl (and copy to libUser32.so).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>

static Window find_named(Display *display, Window window, const char *name)
{
    char *title = NULL;
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0, i;

    if (XFetchName(display, window, &title) && title != NULL)
    {
        int same = strcmp(title, name) == 0;
        XFree(title);
        if (same)
        {
            /* The form's handle under Mono is the first child of the titled window. */
            if (XQueryTree(display, window, &root, &parent, &children, &count) && count > 0)
            {
                found = children[0];
            }
            if (children != NULL)
            {
                XFree(children);
            }
            return found;
        }
    }
    if (!XQueryTree(display, window, &root, &parent, &children, &count))
    {
        return 0;
    }
    for (i = 0; i < count && found == 0; i++)
    {
        found = find_named(display, children[i], name);
    }
    if (children != NULL)
    {
        XFree(children);
    }
    return found;
}

/* Returns the form handle of the top window titled lpWindowName, or 0 (also with no display). */
intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
    Display *display;
    Window found;

    (void)lpClassName;
    if (lpWindowName == NULL || (display = XOpenDisplay(NULL)) == NULL)
    {
        return 0;
    }
    found = find_named(display, DefaultRootWindow(display), lpWindowName);
    XCloseDisplay(display);
    return (intptr_t)found;
}

typedef void *(*get_root_domain_fn)(void);
typedef void *(*thread_attach_fn)(void *domain);
typedef void *(*image_loaded_fn)(const char *name);
typedef void *(*class_from_name_fn)(void *image, const char *name_space, const char *name);
typedef void *(*method_from_name_fn)(void *klass, const char *name, int param_count);
typedef void *(*runtime_invoke_fn)(void *method, void *obj, void **params, void **exc);
typedef void *(*object_unbox_fn)(void *obj);

/* Queues the message for the window's thread; returns nonzero when Mono accepted it. */
int PostMessage(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    void *image, *klass, *method, *result, *exc = NULL;
    void *args[4] = { &hWnd, &msg, &wParam, &lParam };
    get_root_domain_fn get_root_domain = (get_root_domain_fn)dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    thread_attach_fn thread_attach = (thread_attach_fn)dlsym(RTLD_DEFAULT, "mono_thread_attach");
    image_loaded_fn image_loaded = (image_loaded_fn)dlsym(RTLD_DEFAULT, "mono_image_loaded");
    class_from_name_fn class_from_name = (class_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_from_name_fn method_from_name = (method_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    runtime_invoke_fn runtime_invoke = (runtime_invoke_fn)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    object_unbox_fn object_unbox = (object_unbox_fn)dlsym(RTLD_DEFAULT, "mono_object_unbox");

    if (hWnd == 0 || get_root_domain == NULL || thread_attach == NULL || image_loaded == NULL
        || class_from_name == NULL || method_from_name == NULL || runtime_invoke == NULL || object_unbox == NULL)
    {
        return 0;
    }
    thread_attach(get_root_domain());
    image = image_loaded("System.Windows.Forms");
    klass = image ? class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
    method = klass ? method_from_name(klass, "PostMessage", 4) : NULL;
    if (method == NULL)
    {
        return 0;
    }
    result = runtime_invoke(method, NULL, args, &exc);
    return exc == NULL && result != NULL && *(unsigned char *)object_unbox(result);
}
