/*
 * Stand-in for Windows' COM runtime (ole32.dll), which this machine does not have: the one
 * function the pool threads call. It registers nothing, reports success and hands back no
 * previous message filter.
 */
#include <stddef.h>

int CoRegisterMessageFilter(void *message_filter, void **previous_filter)
{
    (void)message_filter;
    if (previous_filter != NULL)
        *previous_filter = NULL;
    return 0;
}
