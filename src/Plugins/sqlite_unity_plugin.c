/*
 * sqlite_unity_plugin: the game's native unzip plugin, used by GTLogoAndUpdater
 * (its "c 解压部分" DllImports) to extract the APK's assets and the update packages; on minizip.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <minizip/unzip.h>

typedef struct
{
    unzFile zip;
    char name[65536];   /* current entry's name; zip names are at most 65535 bytes */
    FILE *out;          /* output file between BeginUnCompress and EndUnCompress */
} ZipArchive;

static char *s_buffer = NULL;
static int s_buffer_size = 0;

/* Reads the current entry's name into the handle; 0 on error. */
static int ReadCurrentInfo(ZipArchive *archive, unz_file_info64 *info)
{
    return unzGetCurrentFileInfo64(archive->zip, info, archive->name, sizeof(archive->name),
                                   NULL, 0, NULL, 0) == UNZ_OK;
}

int MallocUnZipBuffer(int size)
{
    free(s_buffer);
    s_buffer = size > 0 ? malloc((size_t)size) : NULL;
    s_buffer_size = s_buffer != NULL ? size : 0;
    return s_buffer != NULL;
}

void FreeUnZipBuffer(void)
{
    free(s_buffer);
    s_buffer = NULL;
    s_buffer_size = 0;
}

void *OpenZipArchive(const char *path)
{
    ZipArchive *archive = calloc(1, sizeof(ZipArchive));
    if (archive == NULL)
    {
        return NULL;
    }
    archive->zip = unzOpen64(path);
    if (archive->zip == NULL)
    {
        free(archive);
        return NULL;
    }
    return archive;
}

void *CloseZipArchive(ZipArchive *archive)
{
    if (archive != NULL)
    {
        unzClose(archive->zip);
        free(archive);
    }
    return NULL;
}

int GotoFirstFileInZipArchive(ZipArchive *archive)
{
    return unzGoToFirstFile(archive->zip) == UNZ_OK;
}

int GotoNextFileInZipArchive(ZipArchive *archive)
{
    return unzGoToNextFile(archive->zip) == UNZ_OK;
}

int GotoFilePosInZipArchive(ZipArchive *archive, int num_of_file, int pos_in_zip_directory)
{
    unz_file_pos pos;
    pos.num_of_file = (uLong)num_of_file;
    pos.pos_in_zip_directory = (uLong)pos_in_zip_directory;
    return unzGoToFilePos(archive->zip, &pos) == UNZ_OK;
}

int GetCurrentFileInfoInZipArchive(ZipArchive *archive, char **path, uint64_t *size,
                                   uint64_t *ufileNum, uint64_t *ufilePos)
{
    unz_file_info64 info;
    unz_file_pos pos;
    size_t length;
    if (!ReadCurrentInfo(archive, &info) || unzGetFilePos(archive->zip, &pos) != UNZ_OK)
    {
        return 0;
    }
    length = strlen(archive->name);
    if (length > 0 && archive->name[length - 1] == '/')
    {
        return 0;
    }
    *path = archive->name;
    *size = info.uncompressed_size;
    *ufileNum = pos.num_of_file;
    *ufilePos = pos.pos_in_zip_directory;
    return 1;
}

int IsCurrentFileNameStartWith(ZipArchive *archive, const char *str)
{
    unz_file_info64 info;
    return ReadCurrentInfo(archive, &info) && strncmp(archive->name, str, strlen(str)) == 0;
}

int BeginUnCompress(ZipArchive *archive, const char *path)
{
    if (unzOpenCurrentFile(archive->zip) != UNZ_OK)
    {
        return 0;
    }
    archive->out = fopen(path, "wb");
    if (archive->out == NULL)
    {
        unzCloseCurrentFile(archive->zip);
        return 0;
    }
    return 1;
}

int UnCompress(ZipArchive *archive)
{
    int read = unzReadCurrentFile(archive->zip, s_buffer, (unsigned)s_buffer_size);
    if (read <= 0)
    {
        return read == 0 ? 0 : -1;
    }
    /* flush each chunk so that a full disk shows here, not later at fclose */
    if (fwrite(s_buffer, 1, (size_t)read, archive->out) != (size_t)read || fflush(archive->out) != 0)
    {
        return -1;
    }
    return read;
}

int EndUnCompress(ZipArchive *archive)
{
    if (archive->out != NULL)
    {
        fclose(archive->out);
        archive->out = NULL;
    }
    unzCloseCurrentFile(archive->zip);
    return 1;
}
