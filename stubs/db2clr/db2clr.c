/* Stand-in for the engine's native library db2clr.dll, which is not rebuilt here.
 * Built as libdb2clr.so beside the assemblies, where Mono finds [DllImport("db2clr.dll")].
 * Tracing and the diagnostic log go to stderr; tracing is on while SQLEC_TRACE is set
 * to anything but 0. The sqlca is laid out as sqlecSqlca in src/sqle_internals-cs.cs. */
#include <errno.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct sqlca_layout {
    char sqlcaid[8];
    int sqlcacb;
    int sqlcode;
    short sqlerrml;
    char sqlerrmc[70];
    char sqlerrp[8];
    int sqlerrd[6];
    char sqlwarn[11];
    char sqlstate[5];
};

int sqlecTraceOn(void)
{
    const char *on = getenv("SQLEC_TRACE");
    return on != NULL && *on != '\0' && strcmp(on, "0") != 0;
}

void sqlecFncEntry(int fncID)
{
    fprintf(stderr, "sqlec trace: fnc %d entry\n", fncID);
}

void sqlecFncRetCode(int fncID, int rc)
{
    fprintf(stderr, "sqlec trace: fnc %d exit rc %d\n", fncID, rc);
}

void sqlecTraceError(int fncID, int probe, int rc)
{
    fprintf(stderr, "sqlec trace: fnc %d probe %d error rc %d\n", fncID, probe, rc);
}

void sqlecLogErrStr(int fncID, int probeID, const char *logMessage, int rc, int sev)
{
    fprintf(stderr, "sqlec log: fnc %d probe %d sev %d rc %d: %s\n",
            fncID, probeID, sev, rc, logMessage ? logMessage : "");
}

/* Each condition has a sqlcode and sqlstate of its own; the text becomes the message tokens. */
static void set_ca(void *sqlca, int sqlcode, const char *sqlstate, const char *tokens)
{
    struct sqlca_layout *ca = sqlca;
    size_t len = tokens ? strlen(tokens) : 0;

    if (len > sizeof ca->sqlerrmc)
        len = sizeof ca->sqlerrmc;
    memcpy(ca->sqlcaid, "SQLCA   ", sizeof ca->sqlcaid);
    ca->sqlcacb = sizeof *ca;
    ca->sqlcode = sqlcode;
    memset(ca->sqlerrmc, 0, sizeof ca->sqlerrmc);
    if (len > 0)
        memcpy(ca->sqlerrmc, tokens, len);
    ca->sqlerrml = (short)len;
    memcpy(ca->sqlstate, sqlstate, sizeof ca->sqlstate);
}

void sqlecSetCAStartFailed(void *sqlca, const char *reason)
{
    set_ca(sqlca, -1001, "58000", reason);
}

void sqlecSetCAException(void *sqlca, void *ufob, const char *errtext)
{
    (void)ufob;
    set_ca(sqlca, -1002, "38000", errtext);
}

void sqlecSetCAClassNotFound(void *sqlca, void *ufob, const char *reason)
{
    (void)ufob;
    set_ca(sqlca, -1003, "39000", reason);
}

void sqlecSetCATruncation(void *sqlca, void *ufob)
{
    (void)ufob;
    set_ca(sqlca, -1004, "22001", NULL);
}

void sqlecSetCAOutOfRange(void *sqlca)
{
    set_ca(sqlca, -1005, "22003", NULL);
}

/* UTF-16 text to the code page; 1208 is UTF-8, any other goes to iconv as CPnnnn. */
int sqlecConvertUnicodeString(void *fromStringPtr, void *toStringDestination,
                              int fromStringCharLength, int toStringBytes,
                              int toStringNullBytes, int toCodePage)
{
    char name[16];
    char *in = fromStringPtr, *out = toStringDestination;
    size_t inLeft = (size_t)fromStringCharLength * 2, outLeft = (size_t)toStringBytes;
    iconv_t cd;
    int rc = 0;

    if (toCodePage == 1208)
        strcpy(name, "UTF-8");
    else
        snprintf(name, sizeof name, "CP%d", toCodePage);
    cd = iconv_open(name, "UTF-16LE");
    if (cd == (iconv_t)-1)
        return EINVAL;
    if (iconv(cd, &in, &inLeft, &out, &outLeft) == (size_t)-1)
        rc = errno;
    iconv_close(cd);
    if (rc == 0)
        memset(out, 0, (size_t)toStringNullBytes);
    return rc;
}
