/* Stand-in for the two Netapi32 functions the OPC UA toolkit (002) imports, built off Windows only;
   not the Windows library. This machine is the network here: NetServerEnum lists its own host name
   as the one server, at level 100 (an array of SERVER_INFO_100, the name a UTF-16 string), in one
   buffer that NetApiBufferFree frees. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { int32_t sv100_platform_id; uint16_t *sv100_name; } SERVER_INFO_100;

int NetServerEnum(const void *servername, int level, void **bufptr, int prefmaxlen, int *entriesread,
                  int *totalentries, int servertype, const void *domain, int *resume_handle)
{
    char host[256] = "";
    size_t length, i;
    SERVER_INFO_100 *info;
    if (level != 100) return 124; /* ERROR_INVALID_LEVEL */
    gethostname(host, sizeof host - 1);
    length = strlen(host);
    info = malloc(sizeof *info + (length + 1) * sizeof(uint16_t));
    if (info == NULL) return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    info->sv100_platform_id = 500; /* PLATFORM_ID_NT */
    info->sv100_name = (uint16_t *)(info + 1);
    for (i = 0; i <= length; i++) info->sv100_name[i] = (unsigned char)host[i];
    *bufptr = info;
    *entriesread = *totalentries = 1;
    *resume_handle = 0;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
