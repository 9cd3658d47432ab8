/* Stand-in for the LSA policy calls of Windows' advapi32, which is not here. The policy database
 * is a text file named by the environment variable LSA_POLICY_FILE: LsaAddAccountRights appends
 * one line per right, the account's SID in S-1-... form, then the right's name. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define STATUS_ACCESS_DENIED 0xC0000022u

typedef struct {
    uint16_t Length;        /* bytes, without a terminator */
    uint16_t MaximumLength;
    uint16_t *Buffer;       /* UTF-16 */
} LSA_UNICODE_STRING;

uint32_t LsaOpenPolicy(LSA_UNICODE_STRING *systemName, void *objectAttributes, int accessMask, void **policyHandle)
{
    const char *path = getenv("LSA_POLICY_FILE");
    FILE *policy = path ? fopen(path, "a") : NULL;
    *policyHandle = policy;
    return policy ? 0 : STATUS_ACCESS_DENIED;
}

uint32_t LsaAddAccountRights(void *policyHandle, const uint8_t *sid, const LSA_UNICODE_STRING *userRights, int countOfRights)
{
    FILE *policy = policyHandle;
    for (int r = 0; r < countOfRights; r++) {
        /* Revision, sub-authority count, 48-bit big-endian authority, then little-endian 32-bit
         * sub-authorities. */
        uint64_t authority = 0;
        for (int i = 2; i < 8; i++)
            authority = authority << 8 | sid[i];
        fprintf(policy, "S-%u-%llu", sid[0], (unsigned long long)authority);
        for (int i = 0; i < sid[1]; i++) {
            const uint8_t *sub = sid + 8 + 4 * i;
            fprintf(policy, "-%u", sub[0] | sub[1] << 8 | sub[2] << 16 | (uint32_t)sub[3] << 24);
        }
        fputc(' ', policy);
        /* The name in UTF-8. */
        for (int i = 0; i < userRights[r].Length / 2; i++) {
            uint16_t c = userRights[r].Buffer[i];
            if (c < 0x80) {
                fputc(c, policy);
            } else if (c < 0x800) {
                fputc(0xC0 | c >> 6, policy);
                fputc(0x80 | (c & 0x3F), policy);
            } else {
                fputc(0xE0 | c >> 12, policy);
                fputc(0x80 | (c >> 6 & 0x3F), policy);
                fputc(0x80 | (c & 0x3F), policy);
            }
        }
        fputc('\n', policy);
    }
    return fflush(policy) == 0 ? 0 : STATUS_ACCESS_DENIED;
}

int LsaClose(void *policyHandle)
{
    return fclose(policyHandle);
}
