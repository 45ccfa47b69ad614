/*
 * Stand-in for the named-semaphore calls of the Windows library kernel32.dll that the remote API
 * diagnostics library (016) makes, and CreateSemaphore for the diagnostics agent's stand-in
 * (stubs/ApiDiagAgent). Built with the machine's C compiler as Kernel32.dll beside the program,
 * whose .config maps kernel32.dll's calls to it under Mono. A Windows semaphore "Name" is the
 * POSIX named semaphore "/Name"; a handle is a small positive number indexing this process's
 * table of open semaphores.
 * A Windows semaphore ends with its last handle, a POSIX one only when unlinked: closing the
 * creator's handle unlinks it, and creating one replaces one left by a process that ended.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define MAX_HANDLES 64
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

struct entry {
    sem_t *sem;
    char name[256];
    int created;
};

static struct entry table[MAX_HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
static __thread uint32_t last_error;

static intptr_t add_handle(sem_t *sem, const char *name, int created)
{
    pthread_mutex_lock(&table_lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (table[i].sem == NULL) {
            table[i].sem = sem;
            snprintf(table[i].name, sizeof table[i].name, "%s", name);
            table[i].created = created;
            pthread_mutex_unlock(&table_lock);
            return i + 1;
        }
    }
    pthread_mutex_unlock(&table_lock);
    sem_close(sem);
    last_error = ERROR_INVALID_HANDLE;
    return 0;
}

static sem_t *find(intptr_t handle)
{
    sem_t *sem = NULL;
    pthread_mutex_lock(&table_lock);
    if (handle >= 1 && handle <= MAX_HANDLES)
        sem = table[handle - 1].sem;
    pthread_mutex_unlock(&table_lock);
    if (sem == NULL)
        last_error = ERROR_INVALID_HANDLE;
    return sem;
}

static void posix_name(const char *name, char *out, size_t size)
{
    snprintf(out, size, "/%s", name);
}

intptr_t CreateSemaphore(void *attributes, int32_t initial, int32_t maximum, const char *name)
{
    char path[256];
    if (name == NULL || initial < 0 || maximum <= 0 || initial > maximum) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    posix_name(name, path, sizeof path);
    sem_unlink(path);
    sem_t *sem = sem_open(path, O_CREAT | O_EXCL, 0600, (unsigned)initial);
    if (sem == SEM_FAILED) {
        last_error = (uint32_t)errno;
        return 0;
    }
    return add_handle(sem, path, 1);
}

intptr_t OpenSemaphore(uint32_t access, int32_t inherit, const char *name)
{
    char path[256];
    if (name == NULL) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    posix_name(name, path, sizeof path);
    sem_t *sem = sem_open(path, 0);
    if (sem == SEM_FAILED) {
        last_error = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    return add_handle(sem, path, 0);
}

uint32_t WaitForSingleObject(intptr_t handle, uint32_t milliseconds)
{
    sem_t *sem = find(handle);
    if (sem == NULL)
        return WAIT_FAILED;
    int rc;
    if (milliseconds == INFINITE) {
        while ((rc = sem_wait(sem)) != 0 && errno == EINTR)
            ;
    } else {
        struct timespec deadline;
        clock_gettime(CLOCK_REALTIME, &deadline);
        deadline.tv_sec += milliseconds / 1000;
        deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
        if (deadline.tv_nsec >= 1000000000L) {
            deadline.tv_sec++;
            deadline.tv_nsec -= 1000000000L;
        }
        while ((rc = sem_timedwait(sem, &deadline)) != 0 && errno == EINTR)
            ;
        if (rc != 0 && errno == ETIMEDOUT)
            return WAIT_TIMEOUT;
    }
    if (rc != 0) {
        last_error = (uint32_t)errno;
        return WAIT_FAILED;
    }
    return WAIT_OBJECT_0;
}

/* The caller reads the previous count as a pointer-sized value, so all of it is written. */
int32_t ReleaseSemaphore(intptr_t handle, int32_t count, intptr_t *previous)
{
    sem_t *sem = find(handle);
    int value;
    if (sem == NULL)
        return 0;
    if (count <= 0) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    sem_getvalue(sem, &value);
    for (int i = 0; i < count; i++)
        sem_post(sem);
    if (previous != NULL)
        *previous = value;
    return 1;
}

int32_t CloseHandle(intptr_t handle)
{
    struct entry closed = { NULL };
    pthread_mutex_lock(&table_lock);
    if (handle >= 1 && handle <= MAX_HANDLES && table[handle - 1].sem != NULL) {
        closed = table[handle - 1];
        table[handle - 1].sem = NULL;
    }
    pthread_mutex_unlock(&table_lock);
    if (closed.sem == NULL) {
        last_error = ERROR_INVALID_HANDLE;
        return 0;
    }
    sem_close(closed.sem);
    if (closed.created)
        sem_unlink(closed.name);
    return 1;
}

uint32_t GetLastError(void)
{
    return last_error;
}
