/* Stand-in for SQLite.Interop.dll, the native half of System.Data.SQLite 1.0.115.5, which its package lacks for
   linux-arm64 (built and used on every machine alike). Built with gcc against Debian's libsqlite3 (-lsqlite3); it
   exports, under System.Data.SQLite's entry-point names, only what this program's data access calls, and registers
   the SQL functions last_rows_affected() and CHARINDEX() that the EF6 provider's SQL uses. */
#include <sqlite3.h>
#include <string.h>

typedef sqlite3 *D;
typedef sqlite3_stmt *S;
#define W(entry, ret, call, params, args) ret entry params { return call args; }
#define TEXT(entry, call, params, args) \
    const char *entry params { const char *s = call args; *len = s ? (int)strlen(s) : 0; return s; }

W(SI32b0162a49ae8729, const char *, sqlite3_libversion, (void), ())
W(SI00b5de0dbe05adc8, int, sqlite3_libversion_number, (void), ())
W(SIfc350ae509dc2b53, void, sqlite3_free, (void *p), (p))
W(SI3f596ca698b243fc, sqlite3_int64, sqlite3_last_insert_rowid, (D db), (db))
W(SI8e33e5864c547f3f, int, sqlite3_busy_timeout, (D db, int ms), (db, ms))
W(SI5b7374ef2d63d8eb, int, sqlite3_bind_double, (S st, int i, double v), (st, i, v))
W(SIde347320a2d725fa, int, sqlite3_bind_int, (S st, int i, int v), (st, i, v))
W(SI46481015c7f49c68, int, sqlite3_bind_int64, (S st, int i, sqlite3_int64 v), (st, i, v))
W(SIa618e7f1e95b5c32, int, sqlite3_bind_null, (S st, int i), (st, i))
W(SI2bc16556d60ccfcd, int, sqlite3_bind_text, (S st, int i, const char *v, int n, void (*f)(void *)), (st, i, v, n, f))
W(SId6deafdcc0c75049, int, sqlite3_bind_blob, (S st, int i, const void *v, int n, void (*f)(void *)), (st, i, v, n, f))
W(SI31a566678d8c54ab, int, sqlite3_bind_parameter_count, (S st), (st))
W(SIf8ee6276be88ce12, int, sqlite3_column_count, (S st), (st))
W(SI9c6d7cd7b7d38055, int, sqlite3_step, (S st), (st))
W(SIb4089165600bb7f5, int, sqlite3_stmt_readonly, (S st), (st))
W(SIa3f7b31190ce0815, double, sqlite3_column_double, (S st, int i), (st, i))
W(SIbff6307869d58daf, int, sqlite3_column_int, (S st, int i), (st, i))
W(SIf8364af380546f2d, sqlite3_int64, sqlite3_column_int64, (S st, int i), (st, i))
W(SIbc9b0b73a965892b, const void *, sqlite3_column_blob, (S st, int i), (st, i))
W(SId99ac2a61d035e11, int, sqlite3_column_bytes, (S st, int i), (st, i))
W(SI4983499b64278231, int, sqlite3_column_type, (S st, int i), (st, i))
W(SI4ceb9ee614df7639, int, sqlite3_busy_handler, (D db, int (*f)(void *, int), void *p), (db, f, p))
W(SI0a8f1a0337a9feb7, void, sqlite3_progress_handler, (D db, int n, int (*f)(void *), void *p), (db, n, f, p))
W(SI2c7820fd77bf7594, int, sqlite3_set_authorizer, (D db, int (*f)(void *, int, const char *, const char *, const char *, const char *), void *p), (db, f, p))
W(SI546abd8b90c0f48d, void *, sqlite3_update_hook, (D db, void (*f)(void *, int, const char *, const char *, sqlite3_int64), void *p), (db, f, p))
W(SIfd52d1389825aac4, void *, sqlite3_commit_hook, (D db, int (*f)(void *), void *p), (db, f, p))
W(SIea4313bfab0cfe57, void *, sqlite3_rollback_hook, (D db, void (*f)(void *), void *p), (db, f, p))
W(SI3f8b1cdb4dc92eff, int, sqlite3_trace_v2, (D db, unsigned mask, int (*f)(unsigned, void *, void *, void *), void *p), (db, mask, f, p))
W(SI3d45b939740dff51, int, sqlite3_get_autocommit, (D db), (db))
W(SI07646c0ac405baf1, int, sqlite3_extended_result_codes, (D db, int on), (db, on))
W(SIdfd4d81e1791b463, const char *, sqlite3_errstr, (int rc), (rc))
/* config_none, config_int and config_log share one entry point: an option and at most two more words */
W(SIa069da76968b7553, int, sqlite3_config, (int op, void *a, void *b), (op, a, b))

W(SIa1d7e21a548b910c, int, sqlite3_close_v2, (D db), (db))
W(SIdbbe1b52f304f379, int, sqlite3_finalize, (S st), (st))
W(SI7a4943591207dd14, int, sqlite3_reset, (S st), (st))
W(SI6e6c544c028b2de9, int, sqlite3_changes, (D db), (db))
TEXT(SIa9b758d3ae2e9aea, sqlite3_bind_parameter_name, (S st, int i, int *len), (st, i))
TEXT(SI64119fb980b7e962, sqlite3_column_name, (S st, int i, int *len), (st, i))
TEXT(SI8dd2c969f2a6a31e, sqlite3_column_decltype, (S st, int i, int *len), (st, i))
TEXT(SI9bf461db9bf83c22, sqlite3_errmsg, (D db, int *len), (db))

/* interop_libversion */
const char *SI075258fe7332f5c9(void)
{
    return "1.0.115.5";
}

const char *SIe2cb515ade8c0235(S st, int i, int *len)
{
    const char *s = (const char *)sqlite3_column_text(st, i);
    *len = sqlite3_column_bytes(st, i);
    return s;
}

int SIdca7c218fe9393fb(D db, const char *sql, int n, S *st, const char **tail, int *tailLen)
{
    int rc = sqlite3_prepare_v2(db, sql, n, st, tail);
    *tailLen = *tail ? n - (int)(*tail - sql) : 0;
    return rc;
}

/* last_rows_affected(): the rows the last statement changed */
static void last_rows_affected(sqlite3_context *c, int argc, sqlite3_value **argv)
{
    sqlite3_result_int(c, sqlite3_changes(sqlite3_context_db_handle(c)));
}

/* CHARINDEX(find, text): the 1-based character position of find in text, 0 when absent */
static void charindex(sqlite3_context *c, int argc, sqlite3_value **argv)
{
    const char *find = (const char *)sqlite3_value_text(argv[0]), *text = (const char *)sqlite3_value_text(argv[1]), *at;
    int pos = 1;
    if (!find || !text) { sqlite3_result_null(c); return; }
    if (!(at = strstr(text, find))) { sqlite3_result_int(c, 0); return; }
    for (; text < at; text++)
        pos += (*text & 0xC0) != 0x80;
    sqlite3_result_int(c, pos);
}

int SIfcfad09d1b0a60ec(const char *file, const char *vfs, int flags, int extFuncs, D *db)
{
    int rc = sqlite3_open_v2(file, db, flags, vfs && *vfs ? vfs : 0);
    if (rc == SQLITE_OK) {
        sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
        sqlite3_create_function(*db, "CHARINDEX", 2, SQLITE_UTF8, 0, charindex, 0, 0);
    }
    return rc;
}
