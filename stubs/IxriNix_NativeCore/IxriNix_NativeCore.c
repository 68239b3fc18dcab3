/*
 * Stand-in for the IxriNix_NativeCore native plug-in (the device side), not the plug-in itself:
 * the entries that DLLAPI declares, for a desktop with no Java VM and no device. Memory, MD5
 * (OpenSSL), files and free space are real; the message box prints; the JNI calls answer NULL,
 * which JNIInterface reads as failure. BinFile and AB_Decompress move plain bytes and decode
 * nothing. No signal handler is installed (the .NET runtime owns SIGSEGV): the guarded call only
 * keeps count of its nesting.
 */
#include <openssl/evp.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>

typedef int (*RequireDiskSpaceHook)(int size, void *context);
typedef int (*SigHandleHook)(int code);

static RequireDiskSpaceHook require_disk_space_hook;
static SigHandleHook sig_handle_hook;
static int pcall_depth;

void *IxriNix_Malloc(int size) { return malloc((size_t)size); }
void IxriNix_Free(void *ptr) { free(ptr); }
void IxriNix_DebugBreak(void) { fputs("IxriNix_DebugBreak: no debugger to break into\n", stderr); }
void IxriNix_CrashMe(void) { abort(); }

/* ID_OK, as a message box with only an OK button answers. */
int IxriNix_MessageBox(const char *title, const char *msg, unsigned flags)
{
    printf("[MessageBox 0x%x] %s\n%s\n", flags, title, msg);
    fflush(stdout);
    return 1;
}

/* The whole file in a malloc'd buffer, or NULL. */
static unsigned char *read_file(const char *path, long *size)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    unsigned char *data = NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
        data = malloc((size_t)*size + 1);
        if (data && fread(data, 1, (size_t)*size, f) != (size_t)*size) {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    return data;
}

static int write_file(const char *path, const unsigned char *data, long size)
{
    FILE *f = fopen(path, "wb");
    if (!f) return -1;
    int ok = fwrite(data, 1, (size_t)size, f) == (size_t)size;
    return (fclose(f) == 0 && ok) ? 0 : -1;
}

/* Lowercase hex MD5 of the file, malloc'd (the caller's marshaller frees it), or NULL. */
char *IxriNix_MD5File(const char *path)
{
    long size = 0;
    unsigned char *data = read_file(path, &size);
    if (!data) return NULL;
    unsigned char digest[EVP_MAX_MD_SIZE];
    unsigned int len = 0;
    int ok = EVP_Digest(data, (size_t)size, digest, &len, EVP_md5(), NULL);
    free(data);
    if (!ok) return NULL;
    char *hex = malloc(len * 2 + 1);
    for (unsigned int i = 0; i < len; i++) sprintf(hex + i * 2, "%02x", digest[i]);
    return hex;
}

/* A 4-byte little-endian length, then the file's bytes as they are. */
void *BinFile_Read(const char *file, const char *key)
{
    (void)key;
    long size = 0;
    unsigned char *data = read_file(file, &size);
    if (!data) return NULL;
    unsigned char *buf = malloc((size_t)size + 4);
    for (int i = 0; i < 4; i++) buf[i] = (unsigned char)((uint32_t)size >> (8 * i));
    memcpy(buf + 4, data, (size_t)size);
    free(data);
    return buf;
}

void BinFile_Free(void *ptr) { free(ptr); }

/* Writes the source file to the destination as it is; 0 on success. */
int BinFile_Create(const char *srcFile, const char *dstFile, const char *key, const char *tag)
{
    (void)key;
    (void)tag;
    long size = 0;
    unsigned char *data = read_file(srcFile, &size);
    if (!data) return -1;
    int hr = write_file(dstFile, data, size);
    free(data);
    return hr;
}

int IxriNix_SetupRequireDiskSpaceHook(RequireDiskSpaceHook hook)
{
    require_disk_space_hook = hook;
    return 1;
}

/* Copies the bundle out as it is, once the disk-space hook, if any, has granted the room. */
int AB_Decompress(const char *input, const char *output, int *fileSize, void *context)
{
    long size = 0;
    *fileSize = 0;
    unsigned char *data = read_file(input, &size);
    if (!data) return -1;
    if (require_disk_space_hook && !require_disk_space_hook((int)size, context)) {
        free(data);
        return -2;
    }
    int hr = write_file(output, data, size);
    free(data);
    if (hr != 0) return -3;
    *fileSize = (int)size;
    return 0;
}

/* No removable disk on this machine. */
const char *IxriNix_GetRemovableDiskPath(void) { return NULL; }

int64_t IxriNix_GetDiskFreeSpace(const char *path)
{
    struct statvfs st;
    if (statvfs(path, &st) != 0) return -1;
    return (int64_t)st.f_bavail * (int64_t)st.f_frsize;
}

int SigHandle_SetupHook(SigHandleHook hook)
{
    sig_handle_hook = hook;
    return 1;
}

int SigHandle_BeginPCall(void) { return ++pcall_depth; }
void SigHandle_EndPCall(void) { if (pcall_depth > 0) pcall_depth--; }

void *jni_call_java_class_method(const char *className, const char *methodName, const char *paramCode, void **args)
{
    (void)className; (void)methodName; (void)paramCode; (void)args;
    return NULL;
}

void *jni_call_static_java_class_method(const char *className, const char *methodName, const char *paramCode, void **args)
{
    (void)className; (void)methodName; (void)paramCode; (void)args;
    return NULL;
}

/*
 * Reads each argument by its JNI type code in fmt ("(ZIFLjava/lang/String;)V" or the bare codes)
 * and answers them as text, comma-separated, in JNIInterface's layout: a success byte, a 4-byte
 * little-endian length, then the text.
 */
void *jni_test_varaiable_paramter(const char *fmt, void **args)
{
    char text[4096];
    size_t len = 0;
    int n = 0;
    text[0] = '\0';
    for (const char *p = fmt; *p && *p != ')' && len < sizeof(text) - 64; p++) {
        if (!strchr("ZBCSIJFDL", *p)) continue;
        const void *arg = args ? args[n] : NULL;
        const char *sep = n++ ? "," : "";
        if (!arg) {
            len += snprintf(text + len, sizeof(text) - len, "%snull", sep);
            if (*p == 'L') while (*p && *p != ';') p++;
            continue;
        }
        switch (*p) {
        case 'Z': len += snprintf(text + len, sizeof(text) - len, "%s%s", sep, *(const uint8_t *)arg ? "true" : "false"); break;
        case 'B': len += snprintf(text + len, sizeof(text) - len, "%s%d", sep, *(const int8_t *)arg); break;
        case 'C': len += snprintf(text + len, sizeof(text) - len, "%s%c", sep, (char)*(const uint16_t *)arg); break;
        case 'S': len += snprintf(text + len, sizeof(text) - len, "%s%d", sep, *(const int16_t *)arg); break;
        case 'I': len += snprintf(text + len, sizeof(text) - len, "%s%d", sep, *(const int32_t *)arg); break;
        case 'J': len += snprintf(text + len, sizeof(text) - len, "%s%lld", sep, (long long)*(const int64_t *)arg); break;
        case 'F': len += snprintf(text + len, sizeof(text) - len, "%s%g", sep, *(const float *)arg); break;
        case 'D': len += snprintf(text + len, sizeof(text) - len, "%s%g", sep, *(const double *)arg); break;
        case 'L':
            len += snprintf(text + len, sizeof(text) - len, "%s%.*s", sep, (int)(sizeof(text) - len - 1), (const char *)arg);
            while (*p && *p != ';') p++;
            break;
        }
        if (len >= sizeof(text)) len = sizeof(text) - 1;
        if (!*p) break;
    }
    unsigned char *buf = malloc(len + 5);
    buf[0] = 1;
    for (int i = 0; i < 4; i++) buf[1 + i] = (unsigned char)((uint32_t)len >> (8 * i));
    memcpy(buf + 5, text, len);
    return buf;
}
