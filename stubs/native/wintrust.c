/*
 * Stand-in for Windows' trust check (Wintrust.dll's WinVerifyTrust), which Linux lacks. Mono finds
 * it as libWintrust.so. It reads the file path from the WINTRUST_FILE_INFO that the WINTRUST_DATA
 * points to (under Mono that path arrives as UTF-8) and looks only at whether the file is a PE image
 * with an Authenticode signature, that is a non-empty certificate table. It does not judge the
 * signature or its chain.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u
#define TRUST_E_NOSIGNATURE 0x800B0100u
#define IMAGE_DIRECTORY_ENTRY_SECURITY 4

typedef struct
{
    uint32_t cbStruct;
    const char *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct
{
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

static int read_at(FILE *file, long offset, void *buffer, size_t size)
{
    return fseek(file, offset, SEEK_SET) == 0 && fread(buffer, 1, size, file) == size;
}

uint32_t WinVerifyTrust(void *window, void *action, WINTRUST_DATA *data)
{
    uint8_t dos[64], pe[24];
    uint16_t magic;
    uint32_t peOffset, directoryCount, directory[2];
    (void)window;
    (void)action;

    FILE *file = data && data->pFile && data->pFile->pcwszFilePath ? fopen(data->pFile->pcwszFilePath, "rb") : NULL;
    if (!file)
        return TRUST_E_SUBJECT_FORM_UNKNOWN;

    uint32_t result = TRUST_E_SUBJECT_FORM_UNKNOWN;
    if (read_at(file, 0, dos, sizeof dos) && dos[0] == 'M' && dos[1] == 'Z')
    {
        memcpy(&peOffset, dos + 0x3C, sizeof peOffset);
        long optional = (long)peOffset + 24;
        if (read_at(file, peOffset, pe, sizeof pe) && memcmp(pe, "PE\0\0", 4) == 0
            && read_at(file, optional, &magic, sizeof magic) && (magic == 0x10B || magic == 0x20B))
        {
            /* PE32 keeps its data directories 96 bytes into the optional header, PE32+ 112. */
            long directories = optional + (magic == 0x10B ? 96 : 112);
            if (read_at(file, directories - 4, &directoryCount, sizeof directoryCount))
            {
                result = TRUST_E_NOSIGNATURE;
                if (directoryCount > IMAGE_DIRECTORY_ENTRY_SECURITY
                    && read_at(file, directories + 8 * IMAGE_DIRECTORY_ENTRY_SECURITY, directory, sizeof directory)
                    && directory[0] != 0 && directory[1] != 0)
                {
                    result = 0;
                }
            }
        }
    }

    fclose(file);
    return result;
}
