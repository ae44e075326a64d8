/* Stand-in for the Windows library Shlwapi.dll, so that URLComboBox runs under Mono on Linux.
   Only SHAutoComplete, which the control calls: there is no shell to complete from, so it tells
   on standard error what it was asked for. */
#include <stdio.h>
#include <stdint.h>

int32_t SHAutoComplete(void *hwnd, uint32_t flags)
{
	fprintf(stderr, "SHAutoComplete: window %p, flags 0x%08x\n", hwnd, flags);
	return 0;
}
