/*
 * Stand-in for advapi32's RegOpenKeyEx, the only advapi32 call RegistryHarvester reaches under
 * Mono, built as libAdvapi32.so (a name Mono probes for Advapi32.dll). RegistryHarvester calls it
 * to open the 64-bit registry view after searching the Wow6432Node and plain views. Mono's
 * registry has no separate 64-bit view, so there is nothing left to find: it always answers
 * ERROR_FILE_NOT_FOUND with a zero handle, as Windows does for a key that is missing.
 */
#include <stdint.h>

#define ERROR_FILE_NOT_FOUND 2

uint32_t RegOpenKeyEx(uintptr_t hKey, const char *lpSubKey, uint32_t ulOptions, int32_t samDesired,
                      int32_t *phkResult)
{
    *phkResult = 0;
    return ERROR_FILE_NOT_FOUND;
}
