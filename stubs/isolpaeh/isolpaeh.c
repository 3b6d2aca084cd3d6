/* Stand-in for the practice event handler isolpaeh.dll (native): records each practice event it is given, one line per event,
   in the log file named by the environment variable ISOLPAEH_LOG (else isolpaeh-events.log in the current directory). */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#ifdef _WIN32
#define PAEH_EXPORT __declspec(dllexport)
#else
#define PAEH_EXPORT __attribute__((visibility("default")))
#endif

/* Records a simple practice event (event type, client record type and internal id, current event id, anonymous flag as a BOOL);
   returns 0 when the event was recorded, -1 when the log cannot be written. */
PAEH_EXPORT int paeh_simple_event_ex2(int event_type, unsigned char cl_record_type, int cl_internal_id, int event_curr, int anonymous)
{
    const char *path = getenv("ISOLPAEH_LOG");
    FILE *log = fopen(path != NULL && *path != '\0' ? path : "isolpaeh-events.log", "a");
    time_t now = time(NULL);
    char stamp[32];

    if (log == NULL)
    {
        return -1;
    }
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(log, "%s event_type=%d cl_record_type=%u cl_internal_id=%d event_curr=%d anonymous=%d\n",
            stamp, event_type, (unsigned)cl_record_type, cl_internal_id, event_curr, anonymous != 0);
    fclose(log);
    return 0;
}
