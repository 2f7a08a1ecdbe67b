/*
 * Stand-in for the indexing server's native helper library (DataFinderHelper.dll), built as
 * libDataFinderHelper.so. It holds no engine: it keeps plain state in memory (indexes by adaptor
 * type and config, migration tags, registered stores) and answers from its arguments, from files
 * and from what earlier calls recorded. Strings in are UTF-16; strings out are tUsiString objects.
 */
#include <pthread.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t u16;

/* The native string object: UTF-16, NUL-terminated, [begin, end) holds the text. */
typedef struct
{
    u16 *begin;
    u16 *end;
    u16 *storage_end;
} tUsiString;

typedef struct
{
    int adaptorType;
    char *config;
    char *migrationTag;
} IndexEntry;

typedef struct
{
    char *storeType;
    char *name;
    char *parameter;
} StoreEntry;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static IndexEntry *indexes;
static size_t indexCount;
static StoreEntry *stores;
static size_t storeCount;

/* UTF-16 to a new UTF-8 string; NULL gives "". */
static char *ToUtf8(const u16 *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
    {
        length++;
    }

    char *result = malloc(length * 3 + 1);
    size_t out = 0;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            result[out++] = (char)c;
        }
        else if (c < 0x800)
        {
            result[out++] = (char)(0xC0 | (c >> 6));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            result[out++] = (char)(0xE0 | (c >> 12));
            result[out++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            result[out++] = (char)(0xF0 | (c >> 18));
            result[out++] = (char)(0x80 | ((c >> 12) & 0x3F));
            result[out++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
    }
    result[out] = 0;
    return result;
}

/* A new native string object holding the UTF-8 text as UTF-16. */
static tUsiString *NewUsiString(const char *text)
{
    const unsigned char *s = (const unsigned char *)text;
    size_t length = strlen(text);
    u16 *buffer = malloc((length + 1) * 2 * sizeof(u16));
    size_t out = 0;
    for (size_t i = 0; i < length;)
    {
        uint32_t c = s[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
        i++;
        for (int k = 0; k < extra && i < length; k++, i++)
        {
            c = (c << 6) | (s[i] & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            buffer[out++] = (u16)(0xD800 + (c >> 10));
            buffer[out++] = (u16)(0xDC00 + (c & 0x3FF));
        }
        else
        {
            buffer[out++] = (u16)c;
        }
    }
    buffer[out] = 0;

    tUsiString *result = malloc(sizeof(tUsiString));
    result->begin = buffer;
    result->end = buffer + out;
    result->storage_end = buffer + out + 1;
    return result;
}

/* The whole file as a new string, a leading UTF-8 byte order mark dropped; NULL when unreadable. */
static char *ReadFileText(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (file == NULL)
    {
        return NULL;
    }

    size_t size = 0;
    size_t capacity = 4096;
    char *text = malloc(capacity);
    size_t read;
    while ((read = fread(text + size, 1, capacity - size - 1, file)) > 0)
    {
        size += read;
        if (capacity - size - 1 == 0)
        {
            capacity *= 2;
            text = realloc(text, capacity);
        }
    }
    fclose(file);
    text[size] = 0;
    if (size >= 3 && (unsigned char)text[0] == 0xEF && (unsigned char)text[1] == 0xBB && (unsigned char)text[2] == 0xBF)
    {
        memmove(text, text + 3, size - 2);
    }
    return text;
}

static int FileExists(const u16 *path)
{
    char *name = ToUtf8(path);
    struct stat info;
    int exists = stat(name, &info) == 0;
    free(name);
    return exists;
}

/* The file's text as a native string with status 0, or NULL with status 1 when it is missing. */
static tUsiString *FileAsUsiString(const u16 *path, int *status)
{
    char *name = ToUtf8(path);
    char *text = ReadFileText(name);
    free(name);
    if (text == NULL)
    {
        *status = 1;
        return NULL;
    }

    *status = 0;
    tUsiString *result = NewUsiString(text);
    free(text);
    return result;
}

/* The index of this adaptor type and config, or -1; the caller holds the lock. */
static long FindIndex(int adaptorType, const char *config)
{
    for (size_t i = 0; i < indexCount; i++)
    {
        if (indexes[i].adaptorType == adaptorType && strcmp(indexes[i].config, config) == 0)
        {
            return (long)i;
        }
    }
    return -1;
}

/* Adds the index when it is not there yet; 1 when added. */
static int AddIndex(int adaptorType, const u16 *adaptorConfig)
{
    char *config = ToUtf8(adaptorConfig);
    pthread_mutex_lock(&lock);
    int added = FindIndex(adaptorType, config) < 0;
    if (added)
    {
        indexes = realloc(indexes, (indexCount + 1) * sizeof(IndexEntry));
        indexes[indexCount].adaptorType = adaptorType;
        indexes[indexCount].config = config;
        indexes[indexCount].migrationTag = NULL;
        indexCount++;
    }
    pthread_mutex_unlock(&lock);
    if (!added)
    {
        free(config);
    }
    return added;
}

static int HasIndex(int adaptorType, const u16 *adaptorConfig)
{
    char *config = ToUtf8(adaptorConfig);
    pthread_mutex_lock(&lock);
    int found = FindIndex(adaptorType, config) >= 0;
    pthread_mutex_unlock(&lock);
    free(config);
    return found;
}

/* Sets (or, with NULL, clears) the migration tag of an index; 1 when the index is there. */
static int SetMigrationTag(int adaptorType, const u16 *adaptorConfig, const u16 *tag)
{
    char *config = ToUtf8(adaptorConfig);
    pthread_mutex_lock(&lock);
    long i = FindIndex(adaptorType, config);
    if (i >= 0)
    {
        free(indexes[i].migrationTag);
        indexes[i].migrationTag = tag != NULL ? ToUtf8(tag) : NULL;
    }
    pthread_mutex_unlock(&lock);
    free(config);
    return i >= 0;
}

/* An environment id in the 36-character hyphenated form. */
static int IsEnvironmentId(const u16 *id)
{
    for (int i = 0; i < 36; i++)
    {
        if (id == NULL || id[i] == 0)
        {
            return 0;
        }
        int hyphen = i == 8 || i == 13 || i == 18 || i == 23;
        u16 c = id[i];
        int hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        if (hyphen ? c != '-' : !hex)
        {
            return 0;
        }
    }
    return id[36] == 0;
}

/* The store of this type, name and parameter, or -1; the caller holds the lock. */
static long FindStore(const char *storeType, const char *name, const char *parameter)
{
    for (size_t i = 0; i < storeCount; i++)
    {
        if (strcmp(stores[i].storeType, storeType) == 0 && strcmp(stores[i].name, name) == 0 &&
            strcmp(stores[i].parameter, parameter) == 0)
        {
            return (long)i;
        }
    }
    return -1;
}

u16 *usiStringCStrW(tUsiString *str)
{
    return str != NULL ? str->begin : NULL;
}

void usiStringFree(tUsiString *str)
{
    if (str != NULL)
    {
        free(str->begin);
        free(str);
    }
}

tUsiString *ImportAclFromFileSystem(const u16 *path)
{
    char *name = ToUtf8(path);
    struct stat info;
    int exists = stat(name, &info) == 0;
    free(name);
    if (!exists)
    {
        return NULL;
    }

    char acl[256];
    struct passwd *owner = getpwuid(info.st_uid);
    if (owner != NULL)
    {
        snprintf(acl, sizeof(acl), "%s:rwb", owner->pw_name);
    }
    else
    {
        snprintf(acl, sizeof(acl), "%u:rwb", (unsigned)info.st_uid);
    }
    return NewUsiString(acl);
}

tUsiString *GetBackupInformation(const u16 *backupFilePath, int *status)
{
    return FileAsUsiString(backupFilePath, status);
}

tUsiString *ApplyNewUserDefinedModelHierarchy(const u16 *hierarchyFilePath, int *status)
{
    return FileAsUsiString(hierarchyFilePath, status);
}

tUsiString *GetRegisteredDataPlugins(void)
{
    pthread_mutex_lock(&lock);
    size_t length = 1;
    for (size_t i = 0; i < storeCount; i++)
    {
        length += strlen(stores[i].name) + 1;
    }
    char *list = malloc(length);
    list[0] = 0;
    for (size_t i = 0; i < storeCount; i++)
    {
        strcat(list, stores[i].name);
        if (i + 1 < storeCount)
        {
            strcat(list, "\n");
        }
    }
    size_t count = storeCount;
    pthread_mutex_unlock(&lock);

    tUsiString *result = count > 0 ? NewUsiString(list) : NULL;
    free(list);
    return result;
}

int DatabaseSupportsDeferredDeletion(int adaptorType, const u16 *adaptorConfig)
{
    return HasIndex(adaptorType, adaptorConfig);
}

int CreateIndex(int adaptorType, const u16 *adaptorConfig)
{
    return AddIndex(adaptorType, adaptorConfig);
}

int ResetIndex(int adaptorType, const u16 *adaptorConfig)
{
    return HasIndex(adaptorType, adaptorConfig);
}

int DeleteIndex(int adaptorType, const u16 *adaptorConfig)
{
    char *config = ToUtf8(adaptorConfig);
    pthread_mutex_lock(&lock);
    long i = FindIndex(adaptorType, config);
    if (i >= 0)
    {
        free(indexes[i].config);
        free(indexes[i].migrationTag);
        indexes[i] = indexes[--indexCount];
    }
    pthread_mutex_unlock(&lock);
    free(config);
    return i >= 0;
}

int OptimizeIndex(const u16 *environmentId)
{
    return IsEnvironmentId(environmentId);
}

int RecreateQuickSearch(const u16 *environmentId)
{
    return IsEnvironmentId(environmentId);
}

int ConnectToIndex(int adaptorType, const u16 *adaptorConfig, uint32_t version)
{
    (void)version;
    return HasIndex(adaptorType, adaptorConfig);
}

int DatabaseContainsIndex(int adaptorType, const u16 *adaptorConfig)
{
    return HasIndex(adaptorType, adaptorConfig);
}

/* Writes the adaptor type and config to the dump file; 0 when the index is absent. */
int CreateIndexDump(int adaptorType, const u16 *adaptorConfig, const u16 *indexDumpFileName)
{
    if (!HasIndex(adaptorType, adaptorConfig))
    {
        return 0;
    }

    char *name = ToUtf8(indexDumpFileName);
    FILE *file = fopen(name, "wb");
    free(name);
    if (file == NULL)
    {
        return 0;
    }
    char *config = ToUtf8(adaptorConfig);
    fprintf(file, "%d\n%s\n", adaptorType, config);
    free(config);
    return fclose(file) == 0;
}

/* Adds the index when the dump file exists. */
int RestoreInstance(const u16 *environmentId, int adaptorType, const u16 *adaptorConfig,
                    const u16 *indexDumpFileName, uint32_t backupVersion, int isMigration)
{
    (void)environmentId;
    (void)backupVersion;
    (void)isMigration;
    if (!FileExists(indexDumpFileName))
    {
        return 0;
    }
    AddIndex(adaptorType, adaptorConfig);
    return 1;
}

int ResetCrawlerStatistics(const u16 *environmentId)
{
    return IsEnvironmentId(environmentId);
}

int UpgradeIndex(const u16 *environmentId)
{
    return IsEnvironmentId(environmentId);
}

/* Records the migration tag on the index when this backup is part of a migration. */
int ConfirmAndFinalizeBackup(int adaptorType, const u16 *adaptorConfig, int64_t backupTimeInUsiSeconds,
                             int isMigration, const u16 *migrationTag)
{
    (void)backupTimeInUsiSeconds;
    return isMigration ? SetMigrationTag(adaptorType, adaptorConfig, migrationTag) : HasIndex(adaptorType, adaptorConfig);
}

tUsiString *GetMigrationId(int adaptorType, const u16 *adaptorConfig)
{
    char *config = ToUtf8(adaptorConfig);
    tUsiString *result = NULL;
    pthread_mutex_lock(&lock);
    long i = FindIndex(adaptorType, config);
    if (i >= 0 && indexes[i].migrationTag != NULL)
    {
        result = NewUsiString(indexes[i].migrationTag);
    }
    pthread_mutex_unlock(&lock);
    free(config);
    return result;
}

void RemoveMigrationId(int adaptorType, const u16 *adaptorConfig)
{
    SetMigrationTag(adaptorType, adaptorConfig, NULL);
}

/* The stand-in knows no legacy instances. */
tUsiString *GetLegacyInstances(void)
{
    return NULL;
}

int StopLegacyInstance(const u16 *instanceName, const u16 *crypticName, uint32_t version)
{
    (void)instanceName;
    (void)crypticName;
    (void)version;
    return 0;
}

int DeleteLegacyInstance(const u16 *instanceName, const u16 *crypticName, uint32_t version, int deleteIndex)
{
    (void)instanceName;
    (void)crypticName;
    (void)version;
    (void)deleteIndex;
    return 0;
}

int UpgradeLegacyIndex(const u16 *crypticName, uint32_t version)
{
    (void)crypticName;
    (void)version;
    return 0;
}

/* Returns the legacy config file's text, and success when it exists. */
tUsiString *UpgradeLegacyInstance(const u16 *whitelistedApiKey, const u16 *configFilePath, uint32_t version,
                                  const u16 *environmentId, int syncConfig, int *success)
{
    (void)whitelistedApiKey;
    (void)version;
    (void)environmentId;
    (void)syncConfig;
    int status;
    tUsiString *result = FileAsUsiString(configFilePath, &status);
    *success = status == 0;
    return result;
}

int WriteLegacyInstanceStatisticsToIndex(const u16 *configFilePath, uint32_t version, const u16 *environmentId)
{
    (void)version;
    (void)environmentId;
    return FileExists(configFilePath);
}

int64_t GetLegacyUpgradeWarnings(const u16 *instanceName, const u16 *crypticName, uint32_t version)
{
    (void)instanceName;
    (void)crypticName;
    (void)version;
    return 0;
}

int BackupLegacyInstance(const u16 *crypticName, uint32_t version, const u16 *backupPath, int excludeIndex)
{
    (void)crypticName;
    (void)version;
    (void)backupPath;
    (void)excludeIndex;
    return 0;
}

int RegisterUsiStore(const u16 *storeType, const u16 *name, const u16 *parameter)
{
    char *type = ToUtf8(storeType);
    char *storeName = ToUtf8(name);
    char *storeParameter = ToUtf8(parameter);
    pthread_mutex_lock(&lock);
    int added = FindStore(type, storeName, storeParameter) < 0;
    if (added)
    {
        stores = realloc(stores, (storeCount + 1) * sizeof(StoreEntry));
        stores[storeCount].storeType = type;
        stores[storeCount].name = storeName;
        stores[storeCount].parameter = storeParameter;
        storeCount++;
    }
    pthread_mutex_unlock(&lock);
    if (!added)
    {
        free(type);
        free(storeName);
        free(storeParameter);
    }
    return added;
}

int UnregisterUsiStore(const u16 *storeType, const u16 *name, const u16 *parameter)
{
    char *type = ToUtf8(storeType);
    char *storeName = ToUtf8(name);
    char *storeParameter = ToUtf8(parameter);
    pthread_mutex_lock(&lock);
    long i = FindStore(type, storeName, storeParameter);
    if (i >= 0)
    {
        free(stores[i].storeType);
        free(stores[i].name);
        free(stores[i].parameter);
        for (size_t k = (size_t)i; k + 1 < storeCount; k++)
        {
            stores[k] = stores[k + 1];
        }
        storeCount--;
    }
    pthread_mutex_unlock(&lock);
    free(type);
    free(storeName);
    free(storeParameter);
    return i >= 0;
}
