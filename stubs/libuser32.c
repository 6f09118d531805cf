/*
 * Stand-in for the user32.dll and kernel32.dll functions the launcher calls through DllImport,
 * which Mono on Linux does not have. Built as libuser32.so and given by LD_PRELOAD, where Mono
 * finds both names' functions. There are no native windows, hooks or menus here: each call
 * answers as Windows does when there is nothing to do.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

static uint32_t execution_state = 0x80000000u; /* ES_CONTINUOUS */
static uint32_t thread_error_mode = 0;

uint32_t SetThreadExecutionState(uint32_t state)
{
    uint32_t previous = execution_state;
    execution_state = state;
    return previous;
}

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

uint32_t GetThreadErrorMode(void) { return thread_error_mode; }

int SetThreadErrorMode(uint32_t mode, uint32_t *old_mode)
{
    if (old_mode) *old_mode = thread_error_mode;
    thread_error_mode = mode;
    return 1;
}

/* No message-box hooks: the box keeps its own button texts. */
int SetWindowsHookEx(int id, void *proc, void *instance, int thread) { return 0; }
int CallNextHookEx(int hook, int code, void *wparam, void *lparam) { return 0; }
int UnhookWindowsHookEx(int hook) { return 1; }
int SetDlgItemText(void *wnd, int item, const void *text) { return 0; }
int GetDlgItemText(void *wnd, int item, void *text, int max) { return 0; }

/* No native windows to bring forward or menus to trim. */
int SetForegroundWindow(void *wnd) { return 0; }
int ShowWindowAsync(void *wnd, int cmd) { return 0; }
int IsIconic(void *wnd) { return 0; }
void *GetSystemMenu(void *wnd, int revert) { return 0; }
int RemoveMenu(void *menu, int pos, int flags) { return 0; }
int LockWorkStation(void) { return 0; }
