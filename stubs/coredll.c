/* Stand-in for Windows CE's coredll, the device's operating system: the three calls the game imports, doing nothing a device would show. */
#include <stddef.h>

/* The stand-in sees no other window, so a new instance always starts. */
void *FindWindow(const char *className, const char *wndName)
{
	return NULL;
}

int SetForegroundWindow(void *hWnd)
{
	return 1;
}

/* These machines have no sound device: nothing is played. */
int PlaySound(const unsigned char *sound, void *hMod, int flags)
{
	return 1;
}
