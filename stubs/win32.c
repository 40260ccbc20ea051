/* Stand-in for kernel32/shell32 on Linux (built into libwin32.so): LoadLibrary, FreeLibrary and SHFileOperation (FO_COPY only). */

#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fnmatch.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>

#define FO_COPY         2
#define FOF_NORECURSION 0x1000

/* Mirrors Shell32.SHFILEOPSTRUCT (Sequential, Ansi; the bool is a 4-byte BOOL). */
typedef struct
{
    void           *hwnd;
    unsigned int    wFunc;
    const char     *pFrom;
    const char     *pTo;
    unsigned short  fFlags;
    int             fAnyOperationsAborted;
    void           *hNameMappings;
    const char     *lpszProgressTitle;
} SHFILEOPSTRUCT;

/* dlopen with RTLD_NOW; NULL when the library cannot be loaded. */
void *LoadLibrary(const char *lpFileName)
{
    if (lpFileName == NULL)
        return NULL;
    return dlopen(lpFileName, RTLD_NOW);
}

/* Nonzero on success. A NULL handle returns 0 (failure), as Windows does for an invalid handle. */
int FreeLibrary(void *hModule)
{
    if (hModule == NULL)
        return 0;
    return dlclose(hModule) == 0;
}

/* Creates path and its missing parents, like mkdir -p. Returns 0 or an errno value. */
static int make_dirs(const char *path)
{
    char buf[PATH_MAX];
    struct stat st;
    size_t len = strlen(path);

    if (len == 0 || len >= sizeof(buf))
        return ENAMETOOLONG;
    memcpy(buf, path, len + 1);

    for (char *p = buf + 1; ; p++)
    {
        if (*p == '/' || *p == '\0')
        {
            char c = *p;
            *p = '\0';
            if (mkdir(buf, 0777) != 0 && errno != EEXIST)
                return errno;
            if (stat(buf, &st) != 0)
                return errno;
            if (!S_ISDIR(st.st_mode))
                return ENOTDIR;
            *p = c;
            if (c == '\0')
                return 0;
        }
    }
}

/* Copies one regular file and its permission bits. Returns 0 or an errno value. */
static int copy_file(const char *from, const char *to, mode_t mode)
{
    char buf[65536];
    size_t n;
    int rc = 0;
    FILE *in, *out;

    if ((in = fopen(from, "rb")) == NULL)
        return errno;
    if ((out = fopen(to, "wb")) == NULL)
    {
        rc = errno;
        fclose(in);
        return rc;
    }

    while ((n = fread(buf, 1, sizeof(buf), in)) > 0)
    {
        if (fwrite(buf, 1, n, out) != n)
        {
            rc = errno ? errno : EIO;
            break;
        }
    }
    if (rc == 0 && ferror(in))
        rc = EIO;
    fclose(in);
    if (fclose(out) != 0 && rc == 0)
        rc = errno;
    if (rc == 0)
        chmod(to, mode & 07777);
    return rc;
}

/*
 * Copies the entries of dir that match mask (NULL: all) into target. Subfolders are copied
 * completely when recurse is set and skipped otherwise. The target folder itself (stop) is skipped
 * so that a target inside the source does not copy into itself. Returns 0 or an errno value.
 */
static int copy_dir(const char *dir, const char *mask, const char *target, int recurse, const struct stat *stop)
{
    char from[PATH_MAX], to[PATH_MAX];
    struct dirent *de;
    struct stat st;
    int rc;
    DIR *d;

    if ((d = opendir(dir)) == NULL)
        return errno;
    if ((rc = make_dirs(target)) != 0)
    {
        closedir(d);
        return rc;
    }

    while (rc == 0 && (de = readdir(d)) != NULL)
    {
        if (strcmp(de->d_name, ".") == 0 || strcmp(de->d_name, "..") == 0)
            continue;
        if (mask != NULL && fnmatch(mask, de->d_name, 0) != 0)
            continue;
        if ((size_t)snprintf(from, sizeof(from), "%s/%s", dir, de->d_name) >= sizeof(from) ||
            (size_t)snprintf(to, sizeof(to), "%s/%s", target, de->d_name) >= sizeof(to))
        {
            rc = ENAMETOOLONG;
            break;
        }
        if (stat(from, &st) != 0)
            rc = errno;
        else if (S_ISDIR(st.st_mode))
        {
            if (recurse && !(st.st_dev == stop->st_dev && st.st_ino == stop->st_ino))
                rc = copy_dir(from, NULL, to, recurse, stop);
        }
        else if (S_ISREG(st.st_mode))
            rc = copy_file(from, to, st.st_mode);
    }

    closedir(d);
    return rc;
}

/*
 * FO_COPY only: pFrom is a folder and a mask, e.g. "/data/db/" followed by "*.*" ("*.*" means
 * every entry, other masks go through fnmatch); pTo is the target folder, created as needed.
 * Without FOF_NORECURSION the matching subfolders are copied recursively. Returns 0 on success, otherwise nonzero (an errno
 * value, or EINVAL for missing arguments or another wFunc). fAnyOperationsAborted is always 0.
 */
int SHFileOperation(SHFILEOPSTRUCT *lpFileOp)
{
    char dir[PATH_MAX];
    const char *slash, *mask;
    struct stat stop;
    int rc;

    if (lpFileOp == NULL)
        return EINVAL;
    lpFileOp->fAnyOperationsAborted = 0;
    if (lpFileOp->wFunc != FO_COPY || lpFileOp->pFrom == NULL || lpFileOp->pTo == NULL || lpFileOp->pTo[0] == '\0')
        return EINVAL;

    slash = strrchr(lpFileOp->pFrom, '/');
    if (slash == NULL)
    {
        strcpy(dir, ".");
        mask = lpFileOp->pFrom;
    }
    else
    {
        size_t len = (slash == lpFileOp->pFrom) ? 1 : (size_t)(slash - lpFileOp->pFrom);
        if (len >= sizeof(dir))
            return ENAMETOOLONG;
        memcpy(dir, lpFileOp->pFrom, len);
        dir[len] = '\0';
        mask = slash + 1;
    }
    if (strcmp(mask, "*.*") == 0 || strcmp(mask, "*") == 0 || mask[0] == '\0')
        mask = NULL;

    if (stat(dir, &stop) != 0)
        return errno;
    if ((rc = make_dirs(lpFileOp->pTo)) != 0)
        return rc;
    if (stat(lpFileOp->pTo, &stop) != 0)
        return errno;

    return copy_dir(dir, mask, lpFileOp->pTo, !(lpFileOp->fFlags & FOF_NORECURSION), &stop);
}
