/* Stand-in for the Windows kernel32.dll function that the program imports (PowerScreensaver.cs).
 * Built by gcc into libkernel32.so, which Mono loads for "kernel32.dll" from the assemblies' folder.
 * There is no power manager here: the thread's execution state is kept and reported back. */
#include <stdint.h>

#define ES_CONTINUOUS 0x80000000u

static uint32_t state = ES_CONTINUOUS;

/* Returns the previous state; without ES_CONTINUOUS the request lasts one call and is not kept. */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = state;
    if (flags & ES_CONTINUOUS)
        state = flags;
    return previous;
}
