/* Stand-in for the Windows system library kernel32.dll (native), with only the members that the tax module's start-up and
   unload call: EncodePointer and DecodePointer. As on Windows, a pointer is encoded with a secret of the process, chosen
   here when the library is loaded, and only DecodePointer in the same process gives it back. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

#ifdef _WIN32
#define KERNEL32_EXPORT __declspec(dllexport)
#else
#define KERNEL32_EXPORT __attribute__((visibility("default")))
#endif

static uintptr_t process_cookie;

/* Chooses the process's secret from its id, the time and where the library was loaded. */
__attribute__((constructor)) static void choose_process_cookie(void)
{
    process_cookie = ((uintptr_t)getpid() << 20) ^ (uintptr_t)time(NULL) ^ (uintptr_t)&process_cookie;
}

/* Encodes a pointer with the process's secret. */
KERNEL32_EXPORT void *EncodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ process_cookie);
}

/* Gives back a pointer encoded by EncodePointer in this process. */
KERNEL32_EXPORT void *DecodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ process_cookie);
}
