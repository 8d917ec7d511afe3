/* Stand-in for the Windows window functions of user32.dll, which Linux lacks.
   Mono loads it as libuser32.so for [DllImport("user32.dll")]: no window is
   ever found, and nothing is shown or hidden. */
#include <stddef.h>

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return NULL;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
	return 0;
}
