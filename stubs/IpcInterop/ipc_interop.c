/*
 * Stand-in for the native queue library Talrotro.Rtd.Ipc.Interop.dll, which the data server and
 * the spreadsheet's side of it share and which can't be had here. Built for this machine with its
 * C compiler (see the README), under the name the server's DllImport asks for.
 *
 * Queues are POSIX message queues named after the queue names. Client to server: a startup
 * message (cookie, queue from the server, queue to the server, shared stream name), and on a
 * session's queue to the server: subscribe, batch (a marker with the subscribes that follow it in
 * the same message), disconnect, refresh, end of session. Server to client, on the queue from the
 * server: one reply a subscribe (a number, a text, a date or "request outstanding"). The shared
 * stream is a file of blocks (a type-count header, then topic ids with their values) that the
 * server appends and the client reads. Texts travel as UTF-8; strings to and from the runtime are
 * BSTRs as Mono lays them out (a 4-byte byte length before UTF-16 characters, from malloc).
 */
#include <fcntl.h>
#include <mqueue.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef WCHAR *BSTR;

enum { MSG_SIZE = 8192 };

typedef void (*BatchFn)(void);
typedef void (*SubscribeFn)(int topicId, void *args, char keepExistingValue);
typedef void (*DisconnectFn)(int topicId);
typedef void (*RefreshFn)(void *topicIds);

/* The SAFEARRAY of one dimension that the callbacks take. */
typedef struct {
    uint16_t cDims, fFeatures;
    uint32_t cbElements, cLocks;
    void *pvData;
    uint32_t cElements;
    int32_t lLbound;
} SafeArray1;

static void QueuePath(const char *name, char *path, size_t size)
{
    size_t i = 1;
    path[0] = '/';
    for (; *name && i + 1 < size; name++)
        path[i++] = *name == '/' ? '_' : *name;
    path[i] = 0;
}

static mqd_t OpenQueue(const char *name, int create)
{
    char path[256];
    struct mq_attr attr;
    memset(&attr, 0, sizeof attr);
    attr.mq_maxmsg = 10;
    attr.mq_msgsize = MSG_SIZE;
    QueuePath(name, path, sizeof path);
    return create ? mq_open(path, O_CREAT | O_RDWR, 0600, &attr) : mq_open(path, O_RDWR);
}

static void Post(const char *queue, const char *message, size_t length)
{
    mqd_t q = OpenQueue(queue, 1);
    if (q == (mqd_t)-1) {
        perror(queue);
        return;
    }
    mq_send(q, message, length, 0);
    mq_close(q);
}

static ssize_t Receive(const char *queue, char *message)
{
    ssize_t length;
    mqd_t q = OpenQueue(queue, 1);
    if (q == (mqd_t)-1)
        return -1;
    length = mq_receive(q, message, MSG_SIZE, NULL);
    mq_close(q);
    return length;
}

/* UTF-8 text to a new BSTR. */
static BSTR ToBstr(const char *text)
{
    size_t n = 0, i = 0;
    const unsigned char *s = (const unsigned char *)text;
    uint32_t *block = malloc(4 + 2 * strlen(text) + 2);
    WCHAR *out = (WCHAR *)(block + 1);
    while (s[i]) {
        uint32_t c = s[i++];
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (s[i++] & 0x3F) << 12; c |= (s[i++] & 0x3F) << 6; c |= s[i++] & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (s[i++] & 0x3F) << 6; c |= s[i++] & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= s[i++] & 0x3F; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF); }
        else out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    block[0] = (uint32_t)(2 * n);
    return out;
}

/* A BSTR as UTF-8 into text (at most size bytes with the NUL); returns the bytes written. */
static size_t FromBstr(const BSTR value, char *text, size_t size)
{
    size_t n = 0, i, count = value ? ((uint32_t *)value)[-1] / 2 : 0;
    for (i = 0; i < count && n + 5 < size; i++) {
        uint32_t c = value[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < count) c = 0x10000 + ((c - 0xD800) << 10) + (value[++i] - 0xDC00);
        if (c < 0x80) text[n++] = (char)c;
        else if (c < 0x800) { text[n++] = 0xC0 | (c >> 6); text[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { text[n++] = 0xE0 | (c >> 12); text[n++] = 0x80 | ((c >> 6) & 0x3F); text[n++] = 0x80 | (c & 0x3F); }
        else { text[n++] = 0xF0 | (c >> 18); text[n++] = 0x80 | ((c >> 12) & 0x3F); text[n++] = 0x80 | ((c >> 6) & 0x3F); text[n++] = 0x80 | (c & 0x3F); }
    }
    text[n] = 0;
    return n;
}

/* NUL-separated texts from p on, as a SAFEARRAY of BSTRs. */
static SafeArray1 *Texts(const char **p, int count)
{
    int i;
    SafeArray1 *array = calloc(1, sizeof *array);
    BSTR *items = calloc(count ? count : 1, sizeof *items);
    for (i = 0; i < count; i++) {
        items[i] = ToBstr(*p);
        *p += strlen(*p) + 1;
    }
    array->cDims = 1;
    array->fFeatures = 0x100; /* BSTR */
    array->cbElements = sizeof(BSTR);
    array->pvData = items;
    array->cElements = count;
    return array;
}

static void FreeTexts(SafeArray1 *array)
{
    uint32_t i;
    for (i = 0; i < array->cElements; i++)
        free((uint32_t *)((BSTR *)array->pvData)[i] - 1);
    free(array->pvData);
    free(array);
}

static int32_t ReadInt(const char **p)
{
    int32_t value;
    memcpy(&value, *p, 4);
    *p += 4;
    return value;
}

/* ---- the server's side ---- */

void CreateMessageQueue(const char *queueName)
{
    mqd_t q = OpenQueue(queueName, 1);
    if (q != (mqd_t)-1)
        mq_close(q);
}

void DestroyMessageQueue(const char *queueName)
{
    char path[256];
    QueuePath(queueName, path, sizeof path);
    mq_unlink(path);
}

void ReadRtdStartupMessage(const char *startupQueue, BSTR *cookie, BSTR *fromServerQueue, BSTR *toServerQueue, BSTR *sharedMemoryName)
{
    char message[MSG_SIZE + 1];
    const char *p = message + 1;
    ssize_t length;
    do {
        length = Receive(startupQueue, message);
    } while (length < 1 || message[0] != 'S');
    message[length] = 0;
    *cookie = ToBstr(p); p += strlen(p) + 1;
    *fromServerQueue = ToBstr(p); p += strlen(p) + 1;
    *toServerQueue = ToBstr(p); p += strlen(p) + 1;
    *sharedMemoryName = ToBstr(p);
}

static const char *Subscribe(const char *p, SubscribeFn subscribe)
{
    int32_t topicId = ReadInt(&p);
    char keep = *p++;
    int32_t count = ReadInt(&p);
    SafeArray1 *args = Texts(&p, count);
    subscribe(topicId, args, keep);
    FreeTexts(args);
    return p;
}

char ReadRtdSessionMessage(const char *queueName, BatchFn batch, SubscribeFn subscribe, DisconnectFn disconnect, RefreshFn refresh)
{
    char message[MSG_SIZE + 1];
    const char *p = message + 1;
    int32_t count, i;
    SafeArray1 *ids;
    ssize_t length = Receive(queueName, message);
    if (length < 1)
        return 0;
    message[length] = 0;
    switch (message[0]) {
    case 'B':
        count = ReadInt(&p);
        batch();
        for (i = 0; i < count; i++)
            p = Subscribe(p, subscribe);
        return 1;
    case 'U':
        Subscribe(p, subscribe);
        return 1;
    case 'D':
        disconnect(ReadInt(&p));
        return 1;
    case 'R':
        count = ReadInt(&p);
        ids = Texts(&p, count);
        refresh(ids);
        FreeTexts(ids);
        return 1;
    default: /* 'E', end of session */
        return 0;
    }
}

void SendVariantDouble(const char *queueName, double value)
{
    char message[1 + sizeof value] = { 'd' };
    memcpy(message + 1, &value, sizeof value);
    Post(queueName, message, sizeof message);
}

void SendVariantDate(const char *queueName, double oleDate)
{
    char message[1 + sizeof oleDate] = { 't' };
    memcpy(message + 1, &oleDate, sizeof oleDate);
    Post(queueName, message, sizeof message);
}

void SendVariantString(const char *queueName, BSTR value)
{
    char message[MSG_SIZE];
    message[0] = 's';
    Post(queueName, message, 1 + FromBstr(value, message + 1, MSG_SIZE - 1) + 1);
}

void SendRequestOutstanding(const char *queueName)
{
    Post(queueName, "p", 1);
}

static FILE *Stream(const char *sharedName)
{
    char path[300];
    snprintf(path, sizeof path, "/tmp/%s.stream", sharedName);
    return fopen(path, "ab");
}

static void StreamBlock(const char *sharedName, char type, int length, const int *topicId, const void *data, size_t size,
                        int lengthHeader, const int *typeCounts, int strings)
{
    int i;
    char text[MSG_SIZE];
    FILE *f = Stream(sharedName);
    if (!f)
        return;
    if (lengthHeader > 0 && typeCounts) {
        fputc('H', f);
        fwrite(&lengthHeader, 4, 1, f);
        fwrite(typeCounts, 4, lengthHeader, f);
    }
    fputc(type, f);
    fwrite(&length, 4, 1, f);
    for (i = 0; i < length; i++) {
        fwrite(&topicId[i], 4, 1, f);
        if (strings) {
            size_t n = FromBstr(((const BSTR *)data)[i], text, sizeof text);
            fwrite(text, 1, n + 1, f);
        } else if (size) {
            fwrite((const char *)data + i * size, size, 1, f);
        }
    }
    fclose(f);
}

void AddSharedStreamDouble(const char *sharedName, int length, int *topicId, double *data, int lengthHeader, int *typeCounts)
{
    StreamBlock(sharedName, 'd', length, topicId, data, sizeof(double), lengthHeader, typeCounts, 0);
}

void AddSharedStreamDateTime(const char *sharedName, int length, int *topicId, double *data, int lengthHeader, int *typeCounts)
{
    StreamBlock(sharedName, 't', length, topicId, data, sizeof(double), lengthHeader, typeCounts, 0);
}

void AddSharedStreamRequestOutstanding(const char *sharedName, int length, int *topicId, int lengthHeader, int *typeCounts)
{
    StreamBlock(sharedName, 'p', length, topicId, NULL, 0, lengthHeader, typeCounts, 0);
}

void AddSharedStreamString(const char *sharedName, int length, int *topicId, BSTR *data, int lengthHeader, int *typeCounts)
{
    StreamBlock(sharedName, 's', length, topicId, data, 0, lengthHeader, typeCounts, 1);
}

void CloseSharedStream(const char *sharedName)
{
    char path[300];
    snprintf(path, sizeof path, "/tmp/%s.stream", sharedName);
    unlink(path);
}

/* ---- the spreadsheet's side ---- */

/* Makes the session's two queues and posts the startup message. */
void PostRtdStartupMessage(const char *startupQueue, const char *cookie, const char *fromServerQueue, const char *toServerQueue, const char *sharedMemoryName)
{
    char message[MSG_SIZE];
    size_t n = 1;
    message[0] = 'S';
    CreateMessageQueue(fromServerQueue);
    CreateMessageQueue(toServerQueue);
    n += sprintf(message + n, "%s", cookie) + 1;
    n += sprintf(message + n, "%s", fromServerQueue) + 1;
    n += sprintf(message + n, "%s", toServerQueue) + 1;
    n += sprintf(message + n, "%s", sharedMemoryName) + 1;
    Post(startupQueue, message, n);
}

static size_t PutSubscribe(char *p, int topicId, char keepExistingValue, int argc, const char *const *argv)
{
    size_t n = 0;
    int i;
    memcpy(p, &topicId, 4); n += 4;
    p[n++] = keepExistingValue;
    memcpy(p + n, &argc, 4); n += 4;
    for (i = 0; i < argc; i++)
        n += sprintf(p + n, "%s", argv[i]) + 1;
    return n;
}

void SendRtdSubscribe(const char *toServerQueue, int topicId, char keepExistingValue, int argc, const char *const *argv)
{
    char message[MSG_SIZE] = { 'U' };
    Post(toServerQueue, message, 1 + PutSubscribe(message + 1, topicId, keepExistingValue, argc, argv));
}

/* A batch of subscribes with one argument list each: argv holds argc[i] texts for topic i in turn. */
void SendRtdBatch(const char *toServerQueue, int count, const int *topicIds, const int *argc, const char *const *argv)
{
    char message[MSG_SIZE] = { 'B' };
    size_t n = 1;
    int i;
    memcpy(message + n, &count, 4); n += 4;
    for (i = 0; i < count; i++) {
        n += PutSubscribe(message + n, topicIds[i], 0, argc[i], argv);
        argv += argc[i];
    }
    Post(toServerQueue, message, n);
}

void SendRtdDisconnect(const char *toServerQueue, int topicId)
{
    char message[5] = { 'D' };
    memcpy(message + 1, &topicId, 4);
    Post(toServerQueue, message, sizeof message);
}

void SendRtdEndOfSession(const char *toServerQueue)
{
    Post(toServerQueue, "E", 1);
}

/* Waits for one reply; writes it as text and returns its type ('d', 't', 's' or 'p'). */
char ReadRtdReply(const char *fromServerQueue, char *text, int size)
{
    char message[MSG_SIZE + 1];
    double value;
    ssize_t length = Receive(fromServerQueue, message);
    if (length < 1)
        return 0;
    message[length] = 0;
    if (message[0] == 'd' || message[0] == 't') {
        memcpy(&value, message + 1, sizeof value);
        snprintf(text, size, "%g", value);
    } else if (message[0] == 's') {
        snprintf(text, size, "%s", message + 1);
    } else {
        snprintf(text, size, "(request outstanding)");
    }
    return message[0];
}
