/*
 * Stand-in for Windows' credential UI library (credui.dll's CredUIParseUserNameW), which Linux
 * lacks. AdysTech.CredentialManager calls it when it turns a stored credential with a user name
 * into a NetworkCredential; Mono finds this library as libcredui.so beside the package.
 * "DOMAIN\user" splits into domain and user, "user@domain" is kept whole as the user, and any other
 * name answers ERROR_INVALID_ACCOUNT_NAME, on which the package keeps the name as it is.
 */
#include <stdint.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_ACCOUNT_NAME 1315

typedef uint16_t WCHAR;

static int copy(WCHAR *target, int capacity, const WCHAR *from, int length)
{
    if (length + 1 > capacity)
        return 0;
    for (int i = 0; i < length; i++)
        target[i] = from[i];
    target[length] = 0;
    return 1;
}

uint32_t CredUIParseUserNameW(const WCHAR *userName, WCHAR *user, int userMax, WCHAR *domain, int domainMax)
{
    int length = 0, backslash = -1, at = -1;
    for (; userName && userName[length]; length++)
    {
        if (userName[length] == '\\' && backslash < 0)
            backslash = length;
        if (userName[length] == '@')
            at = length;
    }

    if (backslash > 0)
        return copy(domain, domainMax, userName, backslash)
            && copy(user, userMax, userName + backslash + 1, length - backslash - 1) ? 0 : ERROR_INSUFFICIENT_BUFFER;
    if (at > 0)
        return copy(user, userMax, userName, length) && copy(domain, domainMax, userName, 0) ? 0 : ERROR_INSUFFICIENT_BUFFER;
    return ERROR_INVALID_ACCOUNT_NAME;
}
