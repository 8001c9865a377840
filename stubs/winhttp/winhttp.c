/*
 * Stand-in for Windows' winhttp.dll, built by gcc into libwinhttp.so beside the assemblies so
 * that Mono loads it where LorviVio.WinHttp (009) asks for winhttp.dll. It has only the four
 * functions WinHttp declares. The user's proxy settings come from this machine's proxy
 * environment (http_proxy and no_proxy; none where none is set), and automatic proxy discovery
 * always reports that it found nothing.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_WINHTTP_AUTODETECTION_FAILED 12180

typedef uint16_t WCHAR;

typedef struct {
    int32_t autoDetect;
    WCHAR *autoConfigUrl;
    WCHAR *proxy;
    WCHAR *proxyBypass;
} CURRENT_USER_IE_PROXY_CONFIG;

typedef struct {
    int32_t accessType;
    WCHAR *proxy;
    WCHAR *proxyBypass;
} PROXY_INFO;

/* A UTF-16 copy of an ASCII environment value, allocated for the marshaller to free. */
static WCHAR *wide_env(const char *upper, const char *lower)
{
    const char *value = getenv(lower);
    if (value == NULL || *value == '\0')
        value = getenv(upper);
    if (value == NULL || *value == '\0')
        return NULL;

    size_t n = strlen(value);
    WCHAR *w = malloc((n + 1) * sizeof(WCHAR));
    for (size_t i = 0; i <= n; i++)
        w[i] = (unsigned char)value[i];
    return w;
}

unsigned int WinHttpOpen(const WCHAR *agent, int accessType, const WCHAR *proxy, const WCHAR *bypass, int flags)
{
    static unsigned int next = 0;
    return ++next;
}

int WinHttpGetIEProxyConfigForCurrentUser(CURRENT_USER_IE_PROXY_CONFIG *config)
{
    config->autoDetect = 0;
    config->autoConfigUrl = NULL;
    config->proxy = wide_env("HTTP_PROXY", "http_proxy");
    config->proxyBypass = wide_env("NO_PROXY", "no_proxy");
    return 1;
}

int WinHttpGetProxyForUrl(unsigned int session, const WCHAR *url, void *options, PROXY_INFO *proxyInfo)
{
    memset(proxyInfo, 0, sizeof(PROXY_INFO));
    errno = ERROR_WINHTTP_AUTODETECTION_FAILED;
    return 0;
}

int WinHttpCloseHandle(unsigned int handle)
{
    return 1;
}
