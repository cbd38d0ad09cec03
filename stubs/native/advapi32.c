/*
 * Stand-in for Windows' credential store (Advapi32.dll's CredReadW, CredWriteW and CredFree),
 * which Linux lacks. AdysTech.CredentialManager calls these three for GetCredentials and
 * SaveCredentials; Mono finds this library as libAdvapi32.so beside the package. Each credential
 * is kept in a file of its own under ~/.credstore, so a later CredReadW in this process or another
 * gets back what CredWriteW was given. Strings are UTF-16, as the package marshals them.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_NOT_FOUND 1168

typedef uint16_t WCHAR;

typedef struct
{
    uint32_t Flags;
    uint32_t Type;
    WCHAR *TargetName;
    WCHAR *Comment;
    uint32_t LastWrittenLow;
    uint32_t LastWrittenHigh;
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist;
    uint32_t AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias;
    WCHAR *UserName;
} CREDENTIALW;

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

/* ~/.credstore/<type>-<target as hex UTF-16 units> */
static int credential_path(const WCHAR *target, uint32_t type, char *path, size_t size, int create)
{
    const char *home = getenv("HOME");
    size_t n = wlen(target);
    int used = snprintf(path, size, "%s/.credstore", home ? home : ".");
    if (create)
        mkdir(path, 0700);
    used += snprintf(path + used, size - used, "/%u-", type);
    for (size_t i = 0; i < n && used + 5 < (int)size; i++)
        used += snprintf(path + used, size - used, "%04x", target[i]);
    return used + 5 < (int)size;
}

int CredWriteW(const CREDENTIALW *credential, uint32_t flags)
{
    char path[4096];
    (void)flags;
    if (!credential || !credential_path(credential->TargetName, credential->Type, path, sizeof path, 1))
    {
        errno = EINVAL;
        return 0;
    }
    FILE *file = fopen(path, "wb");
    if (!file)
        return 0;
    uint32_t userLength = (uint32_t)wlen(credential->UserName);
    int ok = fwrite(&userLength, sizeof userLength, 1, file) == 1
          && fwrite(credential->UserName, sizeof(WCHAR), userLength, file) == userLength
          && fwrite(&credential->Persist, sizeof credential->Persist, 1, file) == 1
          && fwrite(&credential->CredentialBlobSize, sizeof credential->CredentialBlobSize, 1, file) == 1
          && fwrite(credential->CredentialBlob, 1, credential->CredentialBlobSize, file) == credential->CredentialBlobSize;
    ok = (fclose(file) == 0) && ok;
    return ok;
}

int CredReadW(const WCHAR *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    char path[4096];
    struct stat info;
    uint32_t userLength, persist, blobSize;
    (void)flags;
    *credential = NULL;
    if (!credential_path(target, type, path, sizeof path, 0) || stat(path, &info) != 0)
    {
        errno = ERROR_NOT_FOUND;
        return 0;
    }
    FILE *file = fopen(path, "rb");
    if (!file)
        return 0;
    size_t targetLength = wlen(target);
    CREDENTIALW *result = NULL;
    if (fread(&userLength, sizeof userLength, 1, file) == 1 && userLength < 65536)
    {
        /* One block: the structure, then target name, user name and blob; CredFree frees it. */
        result = calloc(1, sizeof *result + (targetLength + 1 + userLength + 1) * sizeof(WCHAR) + 65536);
    }
    int ok = result != NULL;
    if (ok)
    {
        result->TargetName = (WCHAR *)(result + 1);
        memcpy(result->TargetName, target, targetLength * sizeof(WCHAR));
        result->UserName = result->TargetName + targetLength + 1;
        result->CredentialBlob = (uint8_t *)(result->UserName + userLength + 1);
        ok = fread(result->UserName, sizeof(WCHAR), userLength, file) == userLength
          && fread(&persist, sizeof persist, 1, file) == 1
          && fread(&blobSize, sizeof blobSize, 1, file) == 1 && blobSize <= 65536
          && fread(result->CredentialBlob, 1, blobSize, file) == blobSize;
    }
    fclose(file);
    if (!ok)
    {
        free(result);
        errno = EIO;
        return 0;
    }
    /* FILETIME: 100-ns ticks since 1601 */
    uint64_t ticks = ((uint64_t)info.st_mtime + 11644473600ULL) * 10000000ULL;
    result->Type = type;
    result->Persist = persist;
    result->CredentialBlobSize = blobSize;
    result->LastWrittenLow = (uint32_t)ticks;
    result->LastWrittenHigh = (uint32_t)(ticks >> 32);
    *credential = result;
    return 1;
}

void CredFree(void *buffer)
{
    free(buffer);
}
