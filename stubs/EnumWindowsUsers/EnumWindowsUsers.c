/* Stand-in for the product's native hotkey helper SyraRia.EnumWindowsUsers.dll (RegHotkey,
 * UnregHotkey, TriggerHotKey), built with gcc as libSyraRia.EnumWindowsUsers.so beside
 * SyraRia.TouchControl.exe. The real helper registers a system hotkey for the touch-control window
 * and synthesises its key press so Windows sends that window WM_HOTKEY. Here no WM_HOTKEY can be
 * synthesised: the helper only remembers which window registered, and TriggerHotKey reports failure,
 * so TouchControlHiddenForm.MakeForeground waits out its own 10 s and goes on. */
#include <stdint.h>

static void *registered_window = 0;

/* Registers the hotkey for hwnd; TRUE (1) when done. */
uint32_t RegHotkey(void *hwnd)
{
    registered_window = hwnd;
    return hwnd != 0;
}

/* Removes the registration of hwnd; TRUE (1) when hwnd was the registered window. */
uint32_t UnregHotkey(void *hwnd)
{
    if (hwnd == 0 || hwnd != registered_window)
        return 0;
    registered_window = 0;
    return 1;
}

/* Would press the hotkey; no key press can be synthesised here, so FALSE (0). */
uint32_t TriggerHotKey(void)
{
    return 0;
}
