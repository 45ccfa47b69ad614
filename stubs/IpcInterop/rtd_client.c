/*
 * Stand-in for the spreadsheet's side of the data server (the RTD add-in inside each spreadsheet
 * process), which can't be had here: it opens one session on the market-data startup queue, sends
 * a batch and a disconnect, and ends the session.
 *
 * rtd-client [cookie]
 */
#include <stdio.h>
#include <unistd.h>

void PostRtdStartupMessage(const char *, const char *, const char *, const char *, const char *);
void SendRtdBatch(const char *, int, const int *, const int *, const char *const *);
void SendRtdDisconnect(const char *, int);
void SendRtdEndOfSession(const char *);

int main(int argc, char **argv)
{
    const char *cookie = argc > 1 ? argv[1] : "stand-in-client";
    char from[200], to[200], shm[200];
    snprintf(from, sizeof from, "%s.fromServer", cookie);
    snprintf(to, sizeof to, "%s.toServer", cookie);
    snprintf(shm, sizeof shm, "%s.shm", cookie);

    PostRtdStartupMessage("server.queue.{E5431468-D140-4948-A30D-C6F8B5CBFB82}", cookie, from, to, shm);
    printf("session %s opened\n", cookie);
    sleep(2);
    SendRtdBatch(to, 0, NULL, NULL, NULL);
    printf("batch sent\n");
    SendRtdDisconnect(to, 1);
    printf("disconnect sent\n");
    SendRtdEndOfSession(to);
    printf("end of session sent\n");
    return 0;
}
