/*
 * Stand-in for the Windows kernel32 profile (INI) API, GetTickCount and
 * GetTimeZoneInformation, for Mono on Linux.
 *
 * Only the four entry points DllMstrSysMan P/Invokes are provided:
 *   GetPrivateProfileString, WritePrivateProfileString  (ANSI: char* strings)
 *   GetTickCount, GetTimeZoneInformation
 * Mono maps "kernel32" / "kernel32.dll" to this library through the
 * DllMstrSysMan.dll.config dllmap file next to the assembly.
 *
 * Paths: '\' is translated to '/', and a leading drive letter ("C:") is
 * dropped, as MONO_IOMAP=drive does for managed code. Path case is taken as-is.
 * Strings are passed through as bytes (Mono marshals them as UTF-8); section
 * and key names compare ASCII case-insensitively, as on Windows.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* ---------- INI file helpers ---------- */

typedef struct {
    char **lines;   /* lines without their line terminators */
    size_t count;
    int crlf;       /* 1: file used CRLF (or is new), 0: LF only */
} ini_t;

static char *native_path(const char *p)
{
    char *s, *c;
    if (p == NULL)
        return NULL;
    if (isalpha((unsigned char)p[0]) && p[1] == ':')
        p += 2;
    s = strdup(p);
    if (s == NULL)
        return NULL;
    for (c = s; *c; c++)
        if (*c == '\\')
            *c = '/';
    return s;
}

static void ini_free(ini_t *ini)
{
    size_t i;
    for (i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
    ini->lines = NULL;
    ini->count = 0;
}

static int ini_insert(ini_t *ini, size_t at, const char *text, size_t len)
{
    char **grown = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
    char *line;
    if (grown == NULL)
        return 0;
    ini->lines = grown;
    line = malloc(len + 1);
    if (line == NULL)
        return 0;
    memcpy(line, text, len);
    line[len] = '\0';
    memmove(&ini->lines[at + 1], &ini->lines[at], (ini->count - at) * sizeof(char *));
    ini->lines[at] = line;
    ini->count++;
    return 1;
}

static void ini_remove(ini_t *ini, size_t at)
{
    free(ini->lines[at]);
    memmove(&ini->lines[at], &ini->lines[at + 1], (ini->count - at - 1) * sizeof(char *));
    ini->count--;
}

/* Loads the file; a missing file gives an empty ini and returns 0. */
static int ini_load(const char *path, ini_t *ini)
{
    FILE *f;
    char *buf = NULL;
    size_t len = 0, cap = 0, n, start, i;
    char chunk[4096];

    ini->lines = NULL;
    ini->count = 0;
    ini->crlf = 1;
    f = fopen(path, "rb");
    if (f == NULL)
        return 0;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
        if (len + n > cap) {
            char *b;
            cap = (len + n) * 2;
            b = realloc(buf, cap);
            if (b == NULL) {
                free(buf);
                fclose(f);
                return 0;
            }
            buf = b;
        }
        memcpy(buf + len, chunk, n);
        len += n;
    }
    fclose(f);

    start = 0;
    /* skip a UTF-8 byte order mark */
    if (len >= 3 && (unsigned char)buf[0] == 0xEF && (unsigned char)buf[1] == 0xBB &&
        (unsigned char)buf[2] == 0xBF)
        start = 3;
    ini->crlf = (len == 0);
    for (i = start; i <= len; i++) {
        if (i == len || buf[i] == '\n') {
            size_t end = i;
            if (end > start && buf[end - 1] == '\r') {
                end--;
                ini->crlf = 1;
            }
            if (i < len || end > start)
                ini_insert(ini, ini->count, buf + start, end - start);
            start = i + 1;
        }
    }
    free(buf);
    return 1;
}

static int ini_save(const char *path, const ini_t *ini)
{
    FILE *f = fopen(path, "wb");
    size_t i;
    int ok = 1;
    const char *eol = ini->crlf ? "\r\n" : "\n";
    if (f == NULL)
        return 0;
    for (i = 0; i < ini->count; i++)
        if (fputs(ini->lines[i], f) < 0 || fputs(eol, f) < 0)
            ok = 0;
    if (fclose(f) != 0)
        ok = 0;
    return ok;
}

/* Trims whitespace in place: returns start, sets *len. */
static const char *trim(const char *s, size_t len, size_t *out_len)
{
    while (len > 0 && isspace((unsigned char)*s)) {
        s++;
        len--;
    }
    while (len > 0 && isspace((unsigned char)s[len - 1]))
        len--;
    *out_len = len;
    return s;
}

/* If the line is a section header, returns 1 and the trimmed name. */
static int is_section(const char *line, const char **name, size_t *name_len)
{
    size_t len;
    const char *s = trim(line, strlen(line), &len);
    const char *close;
    if (len == 0 || *s != '[')
        return 0;
    close = memchr(s, ']', len);
    if (close == NULL)
        return 0;
    *name = trim(s + 1, (size_t)(close - s - 1), name_len);
    return 1;
}

static int name_eq(const char *a, size_t alen, const char *b)
{
    return alen == strlen(b) && strncasecmp(a, b, alen) == 0;
}

/* If the line is "key=value" for the given key, returns 1 and the value. */
static int key_match(const char *line, const char *key, const char **val, size_t *val_len)
{
    const char *eq = strchr(line, '=');
    const char *k;
    size_t klen;
    if (eq == NULL)
        return 0;
    k = trim(line, (size_t)(eq - line), &klen);
    if (klen == 0 || *k == ';' || !name_eq(k, klen, key))
        return 0;
    if (val != NULL)
        *val = trim(eq + 1, strlen(eq + 1), val_len);
    return 1;
}

/* Finds the section: *first = its header line, *end = index after its last line. */
static int find_section(const ini_t *ini, const char *section, size_t *first, size_t *end)
{
    size_t i;
    const char *name;
    size_t name_len;
    for (i = 0; i < ini->count; i++) {
        if (is_section(ini->lines[i], &name, &name_len) && name_eq(name, name_len, section)) {
            size_t j = i + 1;
            while (j < ini->count && !is_section(ini->lines[j], &name, &name_len))
                j++;
            *first = i;
            *end = j;
            return 1;
        }
    }
    return 0;
}

/* ---------- exported API ---------- */

EXPORT int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                   char *ret, int size, const char *file)
{
    ini_t ini;
    char *path;
    const char *src = def ? def : "";
    size_t src_len = strlen(src);
    size_t first, end, i, n;

    if (ret == NULL || size <= 0)
        return 0;

    path = native_path(file);
    /* NULL section or key (the Windows "enumerate names" forms) is not
     * supported and yields the default. */
    if (path != NULL && section != NULL && key != NULL && ini_load(path, &ini)) {
        if (find_section(&ini, section, &first, &end)) {
            for (i = first + 1; i < end; i++) {
                const char *v;
                size_t vlen;
                if (key_match(ini.lines[i], key, &v, &vlen)) {
                    /* drop one pair of enclosing matching quotes */
                    if (vlen >= 2 && (v[0] == '\'' || v[0] == '"') && v[vlen - 1] == v[0]) {
                        v++;
                        vlen -= 2;
                    }
                    n = (vlen < (size_t)size - 1) ? vlen : (size_t)size - 1;
                    memcpy(ret, v, n);
                    ret[n] = '\0';
                    ini_free(&ini);
                    free(path);
                    return (int)n;
                }
            }
        }
        ini_free(&ini);
    }
    free(path);

    n = (src_len < (size_t)size - 1) ? src_len : (size_t)size - 1;
    memcpy(ret, src, n);
    ret[n] = '\0';
    return (int)n;
}

/* The caller declares the result as 'long' (64-bit in C#); this returns a
 * 64-bit value to match. 1 = success, 0 = failure. */
EXPORT int64_t WritePrivateProfileString(const char *section, const char *key, const char *val,
                                         const char *file)
{
    ini_t ini;
    char *path;
    size_t first, end, i;
    int ok = 1;

    if (section == NULL || file == NULL)
        return 0;
    path = native_path(file);
    if (path == NULL)
        return 0;
    ini_load(path, &ini);

    if (!find_section(&ini, section, &first, &end)) {
        if (key == NULL || val == NULL) {   /* nothing to delete */
            ini_free(&ini);
            free(path);
            return 1;
        }
        {
            size_t hlen = strlen(section) + 2;
            char *hdr = malloc(hlen + 1);
            if (hdr == NULL) {
                ini_free(&ini);
                free(path);
                return 0;
            }
            snprintf(hdr, hlen + 1, "[%s]", section);
            ok = ini_insert(&ini, ini.count, hdr, hlen);
            free(hdr);
        }
        first = ini.count - 1;
        end = ini.count;
    }

    if (ok && key == NULL) {
        /* delete the whole section */
        for (i = end; i > first; i--)
            ini_remove(&ini, i - 1);
    } else if (ok && val == NULL) {
        /* delete the key */
        for (i = end; i > first + 1; i--)
            if (key_match(ini.lines[i - 1], key, NULL, NULL))
                ini_remove(&ini, i - 1);
    } else if (ok) {
        size_t llen = strlen(key) + 1 + strlen(val);
        char *line = malloc(llen + 1);
        size_t at = end;
        int replaced = 0;
        if (line == NULL) {
            ok = 0;
        } else {
            snprintf(line, llen + 1, "%s=%s", key, val);
            for (i = first + 1; i < end; i++) {
                if (key_match(ini.lines[i], key, NULL, NULL)) {
                    free(ini.lines[i]);
                    ini.lines[i] = line;
                    replaced = 1;
                    break;
                }
            }
            if (!replaced) {
                /* append after the section's last non-blank line */
                while (at > first + 1) {
                    size_t tl;
                    trim(ini.lines[at - 1], strlen(ini.lines[at - 1]), &tl);
                    if (tl != 0)
                        break;
                    at--;
                }
                ok = ini_insert(&ini, at, line, llen);
                free(line);
            }
        }
    }

    if (ok)
        ok = ini_save(path, &ini);
    ini_free(&ini);
    free(path);
    return ok ? 1 : 0;
}

EXPORT uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

/* ---------- time zone ---------- */

/* Layout of SystemControl's TimeZoneInformation
 * (Sequential, CharSet.Unicode, names ByValTStr[32] => UTF-16). */
typedef struct {
    int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} systemtime_t;

typedef struct {
    int32_t Bias;
    uint16_t StandardName[32];
    systemtime_t StandardDate;
    int32_t StandardBias;
    uint16_t DaylightName[32];
    systemtime_t DaylightDate;
    int32_t DaylightBias;
} tzinfo_t;

static void put_name(uint16_t *dst, const char *src)
{
    int i;
    memset(dst, 0, 32 * sizeof(uint16_t));
    for (i = 0; src != NULL && src[i] != '\0' && i < 31; i++)
        dst[i] = (unsigned char)src[i];
}

static int is_dst_at(time_t t, long *gmtoff)
{
    struct tm tm;
    localtime_r(&t, &tm);
    *gmtoff = tm.tm_gmtoff;
    return tm.tm_isdst > 0;
}

/* Absolute date of the local wall time (in the old offset) when the change at t happens. */
static void put_date(systemtime_t *st, time_t t, long old_gmtoff)
{
    struct tm tm;
    time_t local = t + old_gmtoff;
    gmtime_r(&local, &tm);
    st->wYear = (int16_t)(tm.tm_year + 1900);
    st->wMonth = (int16_t)(tm.tm_mon + 1);
    st->wDayOfWeek = (int16_t)tm.tm_wday;
    st->wDay = (int16_t)tm.tm_mday;
    st->wHour = (int16_t)tm.tm_hour;
    st->wMinute = (int16_t)tm.tm_min;
    st->wSecond = (int16_t)tm.tm_sec;
    st->wMilliseconds = 0;
}

/* Bias fields are minutes, UTC = local + bias. Transition dates are the
 * current year's changes in absolute form (wYear set); with no daylight
 * time in the current year both dates stay zero and 0 (UNKNOWN) is returned. */
EXPORT uint32_t GetTimeZoneInformation(tzinfo_t *tzi)
{
    time_t now = time(NULL), t, start;
    struct tm tm;
    long std_off = 0, dst_off = 0, off, prev_off;
    int have_std = 0, have_dst = 0, prev, cur;

    if (tzi == NULL)
        return 0xFFFFFFFFu;
    memset(tzi, 0, sizeof *tzi);
    tzset();

    localtime_r(&now, &tm);
    tm.tm_mon = 0;
    tm.tm_mday = 1;
    tm.tm_hour = tm.tm_min = tm.tm_sec = 0;
    tm.tm_isdst = -1;
    start = mktime(&tm);

    /* Walk the year hour by hour, then bisect each change to the second. */
    prev = is_dst_at(start, &prev_off);
    for (t = start; t < start + 366 * 86400L; t += 3600) {
        cur = is_dst_at(t, &off);
        if (cur) {
            have_dst = 1;
            dst_off = off;
        } else {
            have_std = 1;
            std_off = off;
        }
        if (t != start && cur != prev) {
            time_t lo = t - 3600, hi = t;
            long o;
            while (hi - lo > 1) {
                time_t mid = lo + (hi - lo) / 2;
                if (is_dst_at(mid, &o) == prev)
                    lo = mid;
                else
                    hi = mid;
            }
            if (cur)
                put_date(&tzi->DaylightDate, hi, prev_off);
            else
                put_date(&tzi->StandardDate, hi, prev_off);
        }
        prev = cur;
        prev_off = off;
    }
    if (!have_std) {        /* permanent daylight time: treat it as standard */
        std_off = dst_off;
        have_dst = 0;
    }

    tzi->Bias = (int32_t)(-std_off / 60);
    tzi->StandardBias = 0;
    put_name(tzi->StandardName, tzname[0]);
    put_name(tzi->DaylightName, tzname[1]);
    if (!have_dst) {
        memset(&tzi->StandardDate, 0, sizeof tzi->StandardDate);
        memset(&tzi->DaylightDate, 0, sizeof tzi->DaylightDate);
        return 0;           /* TIME_ZONE_ID_UNKNOWN */
    }
    tzi->DaylightBias = (int32_t)(-(dst_off - std_off) / 60);
    return is_dst_at(now, &off) ? 2 : 1;  /* DAYLIGHT : STANDARD */
}
