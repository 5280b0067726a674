/* Stand-in for HRCASealServiceSdk.dll (the SytaVan seal SDK, SyreRen.SytaVan.SytaVanSealHelper):
   WriteToKey(token) fetches the seals of the seal order `token` from the seal service, at the
   address in the environment variable HRSEAL_URL (http://host:port[/base], the server stand-in):
   GET <base>/hrseal/key/<token> answers one "<id>TAB<seal JSON>" line per seal. They replace the
   HR seals in the soft token's seals/ folder (HR_<id>.json). 0 means written. */
#include "token.h"
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

int WriteToKey(const char *token)
{
    const char *url = getenv("HRSEAL_URL");
    char host[256], port[8] = "80", base[512] = "", req[1200], *buf = NULL, *body, *line, *tab, *more;
    struct addrinfo hints = { 0 }, *ai;
    size_t len = 0, cap = 0;
    ssize_t got;
    int fd, ok = 0;
    if (!token || !url || sscanf(url, "http://%255[^:/]", host) != 1 || !tk_present()) return 1;
    url += 7 + strlen(host);
    if (*url == ':') sscanf(url + 1, "%7[0-9]", port), url += 1 + strlen(port);
    snprintf(base, sizeof base, "%s", url);
    if (*base && base[strlen(base) - 1] == '/') base[strlen(base) - 1] = 0;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &ai) != 0) return 1;
    fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
    if (fd >= 0 && connect(fd, ai->ai_addr, ai->ai_addrlen) == 0) {
        snprintf(req, sizeof req, "GET %s/hrseal/key/%s HTTP/1.0\r\nHost: %s\r\n\r\n", base, token, host);
        if (write(fd, req, strlen(req)) == (ssize_t)strlen(req))
            for (;;) {
                if (len + 4097 > cap && (more = realloc(buf, cap = len + 65536))) buf = more;
                if (!buf || (got = read(fd, buf + len, 4096)) <= 0) break;
                len += got;
            }
    }
    if (fd >= 0) close(fd);
    freeaddrinfo(ai);
    if (buf) buf[len] = 0;
    if (buf && strncmp(buf, "HTTP/1.1 200", 12) == 0 && (body = strstr(buf, "\r\n\r\n")) && sl_clear("HR")) {
        ok = 1;
        for (line = strtok(body + 4, "\n"); line; line = strtok(NULL, "\n"))
            if ((tab = strchr(line, '\t'))) {
                *tab = 0;
                ok &= sl_write("HR", line, tab + 1);
            }
    }
    free(buf);
    return !ok;
}
