/*
 * Stand-in for coredll.dll, the Windows CE system library, so that the RFID library runs under
 * Mono on Linux. Only the calls that the library makes: named message queues, auto-reset events,
 * waiting on both, power notifications and SetSystemPowerState, and the idle timer.
 * Built as libcoredll.so; Mono finds it for "coredll.dll" through LD_LIBRARY_PATH.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_MESSAGE 1024
#define MAX_NOTIFY 16
#define EVENT_SET 3
#define PBT_TRANSITION 0x00000001
#define PBT_RESUME 0x00000002
#define POWER_STATE_ON 0x00010000
#define POWER_STATE_SUSPEND 0x00200000

struct message {
	struct message *next;
	uint32_t size;
	unsigned char data[MAX_MESSAGE];
};

struct queue {
	struct queue *next;
	char *name;
	int handles;
	struct message *first, *last;
};

enum kind { KIND_QUEUE, KIND_EVENT };

struct handle {
	enum kind kind;
	struct queue *queue;
	int manual_reset;
	int signaled;
};

typedef struct {
	uint32_t dwSize, dwFlags, dwMaxMessages, cbMaxMessage;
	int32_t bReadAccess;
} MSGQUEUEOPTIONS;

/* One lock and one condition for every object, so a wait sees any change. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct queue *queues;
static struct queue *notified[MAX_NOTIFY];

void *CreateMsgQueue(const char *name, MSGQUEUEOPTIONS *options)
{
	struct handle *h = calloc(1, sizeof *h);
	struct queue *q;

	(void)options;
	pthread_mutex_lock(&lock);
	for (q = queues; q != NULL; q = q->next)
		if (name != NULL && q->name != NULL && strcmp(q->name, name) == 0)
			break;
	if (q == NULL) {
		q = calloc(1, sizeof *q);
		q->name = name != NULL ? strdup(name) : NULL;
		q->next = queues;
		queues = q;
	}
	q->handles++;
	h->kind = KIND_QUEUE;
	h->queue = q;
	pthread_mutex_unlock(&lock);
	return h;
}

int ReadMsgQueue(struct handle *h, unsigned char *buffer, uint32_t size, uint32_t *read, uint32_t timeout, uint32_t *flags)
{
	struct message *m;

	(void)timeout;
	pthread_mutex_lock(&lock);
	m = h->queue->first;
	if (m != NULL) {
		h->queue->first = m->next;
		if (h->queue->first == NULL)
			h->queue->last = NULL;
	}
	pthread_mutex_unlock(&lock);
	if (m == NULL)
		return 0;
	*read = m->size < size ? m->size : size;
	memcpy(buffer, m->data, *read);
	*flags = 0;
	free(m);
	return 1;
}

/* Drops the queue with its messages once its last handle is closed. */
static void release_queue(struct queue *q)
{
	struct queue **p;
	struct message *m;
	int i;

	if (--q->handles > 0)
		return;
	for (p = &queues; *p != q; p = &(*p)->next)
		;
	*p = q->next;
	for (i = 0; i < MAX_NOTIFY; i++)
		if (notified[i] == q)
			notified[i] = NULL;
	while ((m = q->first) != NULL) {
		q->first = m->next;
		free(m);
	}
	free(q->name);
	free(q);
}

int CloseHandle(struct handle *h)
{
	pthread_mutex_lock(&lock);
	if (h->kind == KIND_QUEUE)
		release_queue(h->queue);
	pthread_mutex_unlock(&lock);
	free(h);
	return 1;
}

int CloseMsgQueue(struct handle *h)
{
	return CloseHandle(h);
}

void *CreateEvent(int reserved, int manual_reset, int initial_state, const char *name)
{
	struct handle *h = calloc(1, sizeof *h);

	(void)reserved;
	(void)name;
	h->kind = KIND_EVENT;
	h->manual_reset = manual_reset;
	h->signaled = initial_state;
	return h;
}

int EventModify(struct handle *h, int modification)
{
	if (modification != EVENT_SET)
		return 0;
	pthread_mutex_lock(&lock);
	h->signaled = 1;
	pthread_cond_broadcast(&changed);
	pthread_mutex_unlock(&lock);
	return 1;
}

/* Waits, with no time limit as the library asks, until one handle is ready; returns its index. */
int WaitForMultipleObjects(uint32_t count, struct handle **handles, int wait_all, uint32_t timeout)
{
	uint32_t i;

	(void)wait_all;
	(void)timeout;
	pthread_mutex_lock(&lock);
	for (;;) {
		for (i = 0; i < count; i++) {
			struct handle *h = handles[i];
			if (h->kind == KIND_EVENT && h->signaled) {
				if (!h->manual_reset)
					h->signaled = 0;
				pthread_mutex_unlock(&lock);
				return (int)i;
			}
			if (h->kind == KIND_QUEUE && h->queue->first != NULL) {
				pthread_mutex_unlock(&lock);
				return (int)i;
			}
		}
		pthread_cond_wait(&changed, &lock);
	}
}

void *RequestPowerNotifications(struct handle *h, uint32_t flags)
{
	int i;

	(void)flags;
	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_NOTIFY && notified[i] != NULL; i++)
		;
	if (i == MAX_NOTIFY) {
		pthread_mutex_unlock(&lock);
		return NULL;
	}
	notified[i] = h->queue;
	pthread_mutex_unlock(&lock);
	return &notified[i];
}

int StopPowerNotifications(struct queue **request)
{
	pthread_mutex_lock(&lock);
	*request = NULL;
	pthread_mutex_unlock(&lock);
	return 1;
}

/* Appends a power broadcast as PowerManager reads it: message at 0, flags at 4, length 0 at 8. */
static void post(struct queue *q, uint32_t message, uint32_t flags)
{
	struct message *m = calloc(1, sizeof *m);

	memcpy(m->data, &message, 4);
	memcpy(m->data + 4, &flags, 4);
	m->size = 12;
	if (q->last != NULL)
		q->last->next = m;
	else
		q->first = m;
	q->last = m;
}

/* The handheld goes to the new state; from suspend it wakes again at once. */
uint32_t SetSystemPowerState(const char *name, uint32_t state, uint32_t options)
{
	int i;

	(void)name;
	(void)options;
	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_NOTIFY; i++) {
		if (notified[i] == NULL)
			continue;
		post(notified[i], PBT_TRANSITION, state);
		if (state == POWER_STATE_SUSPEND)
			post(notified[i], PBT_RESUME, POWER_STATE_ON);
	}
	pthread_cond_broadcast(&changed);
	pthread_mutex_unlock(&lock);
	return 0;
}

void SystemIdleTimerReset(void)
{
	fprintf(stderr, "coredll stand-in: SystemIdleTimerReset\n");
}
