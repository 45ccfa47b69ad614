/*
 * Stand-in for the windowing library user32.dll, whose calls the tools make and which Mono's
 * Windows Forms on Linux doesn't provide. Built with the machine's C compiler under the name the
 * DllImports ask for. Windows here belong to the forms library, not to a window manager these
 * calls could reach: parent, foreground and z-order changes do nothing, posted messages are
 * dropped, and no window's rectangle is known.
 */
#include <stdint.h>

int32_t SetWindowLong(void *hwnd, int32_t index, void *value) { return 0; }
int32_t SetForegroundWindow(void *hwnd) { return 0; }
int32_t PostMessage(void *hwnd, int32_t message, void *wparam, void *lparam) { return 0; }
int32_t GetWindowRect(void *hwnd, void *rect) { return 0; }
int32_t SetWindowPos(void *hwnd, void *after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags) { return 0; }
