/* Stand-in for Kernel32.dll under Mono: the calls of APIs.cs, done on this machine's files.
   A pen drive is a FAT disk-image file: drive letter X is the file named by the environment variable PEN_DRIVE_X. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/stat.h>

/* The image that serves the drive letter, or NULL when none does. */
static const char *drive_image(char letter)
{
    char name[] = "PEN_DRIVE_X";
    struct stat st;
    name[10] = (char)(letter & ~0x20);
    const char *path = getenv(name);
    return path && stat(path, &st) == 0 && S_ISREG(st.st_mode) ? path : NULL;
}

int GetDriveType(const char *drive)
{
    return drive_image(drive[0]) ? 2 : 1; /* DRIVE_REMOVABLE : DRIVE_NO_ROOT_DIR */
}

int GetVolumeInformation(const char *volume, char *volume_name, uint32_t volume_name_size, uint32_t *serial,
                         uint32_t *max_length, uint32_t *flags, char *file_system, uint32_t file_system_size)
{
    unsigned char boot[512];
    const char *path = drive_image(volume[0]);
    int fd = path ? open(path, O_RDONLY) : -1;
    if (fd < 0)
        return 0;
    ssize_t n = read(fd, boot, sizeof boot);
    close(fd);
    if (n != sizeof boot || boot[510] != 0x55 || boot[511] != 0xAA)
        return 0;
    int fat32 = boot[22] == 0 && boot[23] == 0; /* 16-bit sectors per FAT is 0 */
    int label = fat32 ? 71 : 43, length = 11;   /* the serial number stands just before the label */
    memcpy(serial, boot + label - 4, 4);
    *max_length = 255;
    *flags = 0;
    while (length > 0 && boot[label + length - 1] == ' ')
        length--;
    snprintf(volume_name, volume_name_size, "%.*s", length, (const char *)boot + label);
    snprintf(file_system, file_system_size, fat32 ? "FAT32" : "FAT");
    return 1;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t security, uint32_t disposition,
                    uint32_t attributes, int32_t template_file)
{
    int reading = access & 0x80000000u, writing = access & 0x40000000u; /* GENERIC_READ, GENERIC_WRITE */
    int mode = reading && writing ? O_RDWR : writing ? O_WRONLY : O_RDONLY;
    if (disposition == 2) /* CREATE_ALWAYS */
        mode |= O_CREAT | O_TRUNC;
    if (strncmp(name, "\\\\.\\", 4) == 0)
        name = drive_image(name[4]);
    return name ? open(name, mode, 0644) : -1; /* -1 is INVALID_HANDLE_VALUE */
}

uint32_t SetFilePointer(intptr_t file, uint32_t low, int32_t *high, uint32_t method)
{
    int64_t offset = high ? (int64_t)((uint64_t)(uint32_t)*high << 32 | low) : (int32_t)low;
    offset = lseek(file, offset, method); /* FILE_BEGIN, FILE_CURRENT, FILE_END are SEEK_SET, SEEK_CUR, SEEK_END */
    if (offset < 0)
        return 0xFFFFFFFFu;
    if (high)
        *high = (int32_t)(offset >> 32);
    return (uint32_t)offset;
}

int ReadFile(intptr_t file, void *buffer, uint32_t size, uint32_t *done, uint32_t overlapped)
{
    ssize_t n = read(file, buffer, size);
    *done = n < 0 ? 0 : (uint32_t)n;
    return n >= 0;
}

int WriteFile(intptr_t file, const void *buffer, uint32_t size, uint32_t *done, uint32_t overlapped)
{
    ssize_t n = write(file, buffer, size);
    *done = n < 0 ? 0 : (uint32_t)n;
    return n >= 0;
}

int CloseHandle(intptr_t file)
{
    return close(file) == 0;
}
