/* Stand-in for the Windows API functions (user32, shell32) that the product P/Invokes; see README.
 * Built with gcc into libuser32.so / libUser32.so / libshell32.so beside the assemblies, where Mono
 * looks for "user32.dll" and "shell32.dll". A call that must reach a window (SendMessage,
 * PostMessage, ClientToScreen) goes back into the stand-in IDE through the function it registers at
 * start; the IDE delivers it to the WinForms window. The clipboard viewer chain is kept here, as
 * Windows keeps it: the IDE asks for its first window to tell it the clipboard changed. */
#include <stdint.h>

enum { HOST_SEND = 1, HOST_POST = 2, HOST_CLIENT_TO_SCREEN = 3, HOST_INVALIDATE = 4 };
enum { WM_CHANGECBCHAIN = 0x030D };

typedef intptr_t (*host_callback)(int op, intptr_t hwnd, intptr_t msg, intptr_t wparam, intptr_t lparam);

static host_callback host;
static intptr_t clipboard_viewer;

void Win32Host_SetCallback(host_callback callback) { host = callback; }

intptr_t Win32Host_GetClipboardViewer(void) { return clipboard_viewer; }

static intptr_t call_host(int op, intptr_t hwnd, intptr_t msg, intptr_t wparam, intptr_t lparam)
{
    return host != 0 && hwnd != 0 ? host(op, hwnd, msg, wparam, lparam) : 0;
}

intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return call_host(HOST_SEND, hwnd, msg, wparam, lparam); }
intptr_t SendMessageA(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return SendMessage(hwnd, msg, wparam, lparam); }
intptr_t SendMessageW(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return SendMessage(hwnd, msg, wparam, lparam); }

int PostMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return hwnd != 0 && host != 0 && call_host(HOST_POST, hwnd, msg, wparam, lparam) != 0; }
int PostMessageA(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return PostMessage(hwnd, msg, wparam, lparam); }
int PostMessageW(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return PostMessage(hwnd, msg, wparam, lparam); }

/* The new viewer becomes the first of the chain; the one before it is returned so it can be
 * told of changes in turn. */
intptr_t SetClipboardViewer(intptr_t hwnd)
{
    intptr_t next = clipboard_viewer;
    clipboard_viewer = hwnd;
    return next;
}
intptr_t SetClipboardViewerA(intptr_t hwnd) { return SetClipboardViewer(hwnd); }
intptr_t SetClipboardViewerW(intptr_t hwnd) { return SetClipboardViewer(hwnd); }

/* Removing the first viewer makes its next the first; otherwise the chain is told, from its
 * first window on, so the viewer before the one leaving can relink. */
int ChangeClipboardChain(intptr_t remove, intptr_t next)
{
    if (clipboard_viewer == remove)
        clipboard_viewer = next;
    else
        call_host(HOST_SEND, clipboard_viewer, WM_CHANGECBCHAIN, remove, next);
    return 1;
}

int ClientToScreen(intptr_t hwnd, int32_t *point) { return (int)call_host(HOST_CLIENT_TO_SCREEN, hwnd, (intptr_t)point, 0, 0); }

/* Through the IDE too. rect: left, top, right, bottom of the client area to repaint, or null for all. */
int InvalidateRect(intptr_t hwnd, const int32_t *rect, int erase) { return (int)call_host(HOST_INVALIDATE, hwnd, (intptr_t)rect, erase, 0); }

int DestroyIcon(intptr_t icon) { return 1; }

/* No shell icon can become an Icon under Mono, so no file information is given. */
uintptr_t SHGetFileInfo(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return 0; }
uintptr_t SHGetFileInfoA(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return 0; }
uintptr_t SHGetFileInfoW(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return 0; }
