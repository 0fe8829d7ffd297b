/* Stand-in for GetVolumeInformation from Windows' Kernel32.dll, which Mono here does not have.
 * Acme.dll.config maps Kernel32.dll to this library. The root path that the caller names (a
 * drive root such as C:\) is read as this machine's root volume, "/": its serial number is the
 * file system id of that volume, folded to 32 bits. */
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

static void copy(char *buffer, int size, const char *text)
{
    if (buffer && size > 0) {
        strncpy(buffer, text, size - 1);
        buffer[size - 1] = 0;
    }
}

int GetVolumeInformation(const char *root, char *volumeName, int volumeNameSize,
                         uint32_t *serialNumber, uint32_t *maximumComponentLength,
                         uint32_t *fileSystemFlags, char *fileSystemName, int fileSystemNameSize)
{
    struct statvfs volume;
    struct stat device;
    uint64_t id;

    (void)root;
    if (statvfs("/", &volume) != 0 || stat("/", &device) != 0)
        return 0;
    id = (uint64_t)volume.f_fsid;
    if (id == 0)
        id = (uint64_t)device.st_dev;
    if (serialNumber)
        *serialNumber = (uint32_t)(id ^ (id >> 32));
    if (maximumComponentLength)
        *maximumComponentLength = (uint32_t)volume.f_namemax;
    if (fileSystemFlags)
        *fileSystemFlags = 0;
    copy(volumeName, volumeNameSize, "");
    copy(fileSystemName, fileSystemNameSize, "");
    return 1;
}
