/* Stand-in for the Windows user32.dll calls EasySign makes (HideCaret, SetForegroundWindow).
 * Mono's Windows Forms draws its own caret and has no window manager hook for these, so the
 * stand-in only answers that the call succeeded. Mapped by <dllmap> in EasySign.exe.config. */
long HideCaret(void *hwnd) { return hwnd != 0; }
int SetForegroundWindow(void *hwnd) { return hwnd != 0; }
