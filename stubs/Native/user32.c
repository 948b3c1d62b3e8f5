/* Stand-in for the Windows API user32.dll: SetForegroundWindow. There is no window to bring forward here. */
int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 1;
}
