/* Stand-in for winmm.dll (libwinmm.so, loaded by Mono for DllImport("winmm.dll")):
 * timeSetEvent as HighPrecisionTimer uses it, a one-shot timer that calls the callback once
 * after msDelay milliseconds on a thread of its own (Mono attaches that thread itself). */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef void (*TimerProc)(int id, int msg, intptr_t user, intptr_t dw1, intptr_t dw2);
typedef struct { int id, delay; TimerProc proc; intptr_t user; } Timer;

static int next_id;

static void *run(void *arg)
{
	Timer t = *(Timer *)arg;
	struct timespec ts = { t.delay / 1000, (long)(t.delay % 1000) * 1000000L };
	free(arg);
	clock_nanosleep(CLOCK_MONOTONIC, 0, &ts, NULL);
	t.proc(t.id, 0, t.user, 0, 0);
	return NULL;
}

int timeSetEvent(int msDelay, int msResolution, TimerProc proc, intptr_t user, int eventType)
{
	pthread_t th;
	pthread_attr_t attr;
	int id, rc;
	Timer *t = malloc(sizeof *t);
	(void)msResolution; (void)eventType;
	if (!t || !proc || msDelay < 1 || msDelay > 1000000) /* winmm's event delay range */
		return free(t), 0;
	*t = (Timer){ id = __sync_add_and_fetch(&next_id, 1), msDelay, proc, user };
	pthread_attr_init(&attr);
	pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
	rc = pthread_create(&th, &attr, run, t);
	pthread_attr_destroy(&attr);
	if (rc != 0)
		return free(t), 0;
	return id;
}
