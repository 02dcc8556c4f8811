// Stand-in for the native social and cloud library "ngserv" that the WELBELIX wrappers in 001_part
// call through DllImport: the library of one device, and a sign-in and game server with no network
// whose data lives in a folder that the games of every player on this machine share. The device's
// local user (its attribute collections and network ids) lives in memory and in a file of the
// folder WELBELIX.Init hands over, with a digest so that a changed file is reported as tampered.
// The server's folder (NGSERV_DATA_DIR, or "ngserv" in the device's folder) holds the users (each
// network id's account, and each account's save as last sent and the device it came from), the
// messages and gifts waiting for their recipients, the tournament entries and the uploaded files;
// a login for a network signs in with the id the network's interface holds, or a local id made for
// that network and installation, and the server answers it from its data.
// Notifications go to the default notification receiver through the player's UnitySendMessage,
// which the engine hands over through UnitySetSendMessage.
// Every object the wrappers hold is a handle (a number that is never reused), so a handle of an
// object that is gone reads as nothing instead of as freed memory.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <fcntl.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

/* WELBELIXServerObject.ErrorCode */
enum { SO_SUCCESS = 0, SO_SUCCESS_WITH_RESIZE = 1, SO_PENDING = 2, SO_WARNING = 3, SO_NOT_AVAILABLE = 4,
	SO_ANONYMOUS_LOGIN = 5, SO_NOT_LOGGED_IN = 6, SO_INCORRECT_APP_VERSION = 7, SO_APP_INVALID = 8,
	SO_INVALID_OBJECT = 9, SO_FAILED = 10 };
/* WELBELIXAttribute.ErrorCode */
enum { AT_NONE = 0, AT_NOT_FOUND = 11, AT_COLLECTION_NOT_FOUND = 12, AT_VALUE_INVALID = 13 };
/* WELBELIXServerObject.DelegateErrorCode */
enum { DE_NO_ERROR = 0, DE_INVALID_DELEGATE = 1, DE_INVALID_OBJECT = 2 };
/* WELBELIXMessage.MsgSubType, PriorityType, TargetLayerType */
enum { MSG_TEXT = 3, MSG_AWARD = 4 };
enum { PRIORITY_TURN_BASED = 5 };
enum { LAYER_CLIENT_ONLY = 2, LAYER_PLUGIN_ONLY = 3 };
/* WELBELIXConst.SocialConnectionState */
enum { SC_IDLE = 0, SC_CONNECTING = 1, SC_COMPLETE = 2 };
/* WELBELIXContentManager.ContentManagerStatus */
enum { CMS_IDLE = 3, CMS_LOCK = 4 };
/* WELBELIXConnection.NetworkConnectionState */
enum { NET_OFFLINE = 0, NET_ONLINE = 2 };
/* CObjectMap.Type */
enum { J_OBJECT = 0, J_ARRAY = 1, J_BOOL = 2, J_INT = 3, J_STRING = 4, J_NULL = 5 };
/* collection kinds of WELBELIX.Register*Collection */
enum { KIND_SUMMARY = 0, KIND_PUBLIC = 1, KIND_PRIVATE = 2 };

enum { K_USER = 1, K_COLL, K_ATTR, K_QUEUE, K_MSG, K_AWARD, K_LIST, K_IFACE, K_CONN, K_TMGR, K_TOUR, K_ROUND,
	K_BRACKET, K_NOTIFY, K_PUSHDETAILS, K_SOCIALMSG, K_TAMPER, K_OBJECTMAP, K_FONT };

/* ---------------------------------------------------------------- helpers */

static char *dupstr(const char *s) { return strdup(s ? s : ""); }
static void setstr(char **dst, const char *s) { free(*dst); *dst = dupstr(s); }
static int streq(const char *a, const char *b) { return strcmp(a ? a : "", b ? b : "") == 0; }
static void copyout(char *buf, int buflen, const char *s)
{
	if (!buf || buflen <= 0) return;
	snprintf(buf, (size_t)buflen, "%s", s ? s : "");
}
static void *grow(void *array, int count, size_t size)
{
	void *p = realloc(array, (size_t)(count + 1) * size);
	if (!p) abort();
	return p;
}
#define PUSH(array, count, value) do { (array) = grow((array), (count), sizeof(*(array))); (array)[(count)++] = (value); } while (0)

static int64_t now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}
static uint64_t now_s(void) { return (uint64_t)(now_ms() / 1000); }

/* FNV-1a, 64 bits */
static uint64_t fnv(uint64_t h, const void *data, size_t len)
{
	const unsigned char *p = data;
	for (size_t i = 0; i < len; i++) { h ^= p[i]; h *= 1099511628211ULL; }
	return h;
}
#define FNV_START 14695981039346656037ULL

static uint64_t random64(void)
{
	uint64_t r = 0;
	FILE *f = fopen("/dev/urandom", "rb");
	if (!f || fread(&r, sizeof r, 1, f) != 1) r = fnv(FNV_START, &r, 0) ^ (uint64_t)now_ms() ^ ((uint64_t)getpid() << 32);
	if (f) fclose(f);
	return r;
}

/* growable text */
typedef struct { char *s; size_t len, cap; } text_t;
static void tput(text_t *t, const char *s, size_t n)
{
	if (t->len + n + 1 > t->cap) {
		t->cap = (t->len + n + 1) * 2;
		t->s = realloc(t->s, t->cap);
		if (!t->s) abort();
	}
	memcpy(t->s + t->len, s, n);
	t->len += n;
	t->s[t->len] = 0;
}
static void tstr(text_t *t, const char *s) { tput(t, s, strlen(s)); }
static void tfmt(text_t *t, const char *fmt, long long v) { char b[64]; snprintf(b, sizeof b, fmt, v); tstr(t, b); }
static void tjson(text_t *t, const char *s)
{
	tstr(t, "\"");
	for (const unsigned char *p = (const unsigned char *)(s ? s : ""); *p; p++) {
		char b[8];
		if (*p == '"' || *p == '\\') { b[0] = '\\'; b[1] = (char)*p; tput(t, b, 2); }
		else if (*p < 0x20) { snprintf(b, sizeof b, "\\u%04x", *p); tstr(t, b); }
		else tput(t, (const char *)p, 1);
	}
	tstr(t, "\"");
}

/* ---------------------------------------------------------------- handles */

typedef struct { int kind; intptr_t handle; int session; int last_read; } hdr_t;

#define CHUNK 4096
#define MAX_CHUNKS 65536
static void **chunks[MAX_CHUNKS];
static intptr_t next_handle = 1;
/* Held while objects are freed: the wrappers' finalizers free theirs on another thread. */
static pthread_mutex_t freeing = PTHREAD_MUTEX_INITIALIZER;

static intptr_t track(void *object, int kind, int session)
{
	hdr_t *h = object;
	intptr_t id = next_handle++;
	if (id / CHUNK >= MAX_CHUNKS) abort();
	if (!chunks[id / CHUNK]) {
		chunks[id / CHUNK] = calloc(CHUNK, sizeof(void *));
		if (!chunks[id / CHUNK]) abort();
	}
	h->kind = kind;
	h->handle = id;
	h->session = session;
	chunks[id / CHUNK][id % CHUNK] = object;
	return id;
}
static void *object_of(intptr_t id, int kind)
{
	if (id <= 0 || id >= next_handle || !chunks[id / CHUNK]) return NULL;
	hdr_t *h = chunks[id / CHUNK][id % CHUNK];
	if (!h || (kind && h->kind != kind)) return NULL;
	return h;
}
static void untrack(intptr_t id)
{
	if (id > 0 && id < next_handle && chunks[id / CHUNK]) chunks[id / CHUNK][id % CHUNK] = NULL;
}
static void *make(size_t size, int kind, int session)
{
	void *p = calloc(1, size);
	if (!p) abort();
	track(p, kind, session);
	return p;
}
#define NEW(type, kind) ((type *)make(sizeof(type), (kind), 1))
#define HANDLE(p) ((p) ? ((hdr_t *)(p))->handle : 0)

/* ---------------------------------------------------------------- JSON */

typedef struct jv { int type; char *s; uint64_t n; int b; struct jv **items; char **keys; int count; } jv;

static void jfree(jv *v)
{
	if (!v) return;
	for (int i = 0; i < v->count; i++) {
		jfree(v->items[i]);
		if (v->keys) free(v->keys[i]);
	}
	free(v->items);
	free(v->keys);
	free(v->s);
	free(v);
}
static void skipws(const char **p) { while (**p == ' ' || **p == '\t' || **p == '\n' || **p == '\r') (*p)++; }
static char *jparse_string(const char **p)
{
	text_t t = { 0 };
	if (**p != '"') return NULL;
	(*p)++;
	tput(&t, "", 0);
	while (**p && **p != '"') {
		char c = *(*p)++;
		if (c != '\\') { tput(&t, &c, 1); continue; }
		c = *(*p)++;
		switch (c) {
		case 'n': tput(&t, "\n", 1); break;
		case 't': tput(&t, "\t", 1); break;
		case 'r': tput(&t, "\r", 1); break;
		case 'b': tput(&t, "\b", 1); break;
		case 'f': tput(&t, "\f", 1); break;
		case 'u': {
			unsigned cp = 0;
			for (int i = 0; i < 4; i++) {
				char h = *(*p)++;
				cp = cp * 16 + (unsigned)((h >= '0' && h <= '9') ? h - '0' : (h >= 'a' && h <= 'f') ? h - 'a' + 10 : (h >= 'A' && h <= 'F') ? h - 'A' + 10 : 0);
			}
			char u[3];
			if (cp < 0x80) { u[0] = (char)cp; tput(&t, u, 1); }
			else if (cp < 0x800) { u[0] = (char)(0xC0 | (cp >> 6)); u[1] = (char)(0x80 | (cp & 63)); tput(&t, u, 2); }
			else { u[0] = (char)(0xE0 | (cp >> 12)); u[1] = (char)(0x80 | ((cp >> 6) & 63)); u[2] = (char)(0x80 | (cp & 63)); tput(&t, u, 3); }
			break;
		}
		case 0: free(t.s); return NULL;
		default: tput(&t, &c, 1);
		}
	}
	if (**p != '"') { free(t.s); return NULL; }
	(*p)++;
	return t.s;
}
static jv *jparse_value(const char **p, int depth)
{
	jv *v;
	skipws(p);
	if (depth > 200) return NULL;
	v = calloc(1, sizeof *v);
	if (!v) abort();
	if (**p == '{' || **p == '[') {
		int object = (**p == '{');
		v->type = object ? J_OBJECT : J_ARRAY;
		(*p)++;
		skipws(p);
		if (**p == (object ? '}' : ']')) { (*p)++; return v; }
		for (;;) {
			char *key = NULL;
			skipws(p);
			if (object) {
				key = jparse_string(p);
				skipws(p);
				if (!key || **p != ':') { free(key); jfree(v); return NULL; }
				(*p)++;
			}
			jv *item = jparse_value(p, depth + 1);
			if (!item) { free(key); jfree(v); return NULL; }
			v->items = grow(v->items, v->count, sizeof *v->items);
			if (object) v->keys = grow(v->keys, v->count, sizeof *v->keys);
			v->items[v->count] = item;
			if (object) v->keys[v->count] = key;
			v->count++;
			skipws(p);
			if (**p == ',') { (*p)++; continue; }
			if (**p == (object ? '}' : ']')) { (*p)++; return v; }
			jfree(v);
			return NULL;
		}
	}
	if (**p == '"') {
		v->type = J_STRING;
		v->s = jparse_string(p);
		if (!v->s) { jfree(v); return NULL; }
		return v;
	}
	if (!strncmp(*p, "true", 4) || !strncmp(*p, "false", 5)) {
		v->type = J_BOOL;
		v->b = (**p == 't');
		*p += v->b ? 4 : 5;
		return v;
	}
	if (!strncmp(*p, "null", 4)) { v->type = J_NULL; *p += 4; return v; }
	if (**p == '-' || (**p >= '0' && **p <= '9')) {
		char *end;
		v->type = J_INT;
		if (**p == '-') v->n = (uint64_t)strtoll(*p, &end, 10);
		else v->n = strtoull(*p, &end, 10);
		if (*end == '.' || *end == 'e' || *end == 'E') {
			double d = strtod(*p, &end);
			v->n = (d < 0) ? (uint64_t)(int64_t)d : (uint64_t)d;
		}
		*p = end;
		return v;
	}
	jfree(v);
	return NULL;
}
static jv *jparse(const char *text)
{
	const char *p = text ? text : "";
	jv *v = jparse_value(&p, 0);
	skipws(&p);
	if (v && *p) { jfree(v); return NULL; }
	return v;
}
static jv *jget(jv *v, const char *key)
{
	if (!v || v->type != J_OBJECT) return NULL;
	for (int i = 0; i < v->count; i++) if (streq(v->keys[i], key)) return v->items[i];
	return NULL;
}
static const char *jstr(jv *v, const char *key) { jv *x = jget(v, key); return (x && x->type == J_STRING) ? x->s : ""; }
static uint64_t jnum(jv *v, const char *key) { jv *x = jget(v, key); return (x && x->type == J_INT) ? x->n : 0; }
static void jwrite(text_t *t, jv *v)
{
	if (v->type == J_OBJECT || v->type == J_ARRAY) {
		tstr(t, v->type == J_OBJECT ? "{" : "[");
		for (int i = 0; i < v->count; i++) {
			if (i) tstr(t, ",");
			if (v->type == J_OBJECT) { tjson(t, v->keys[i]); tstr(t, ":"); }
			jwrite(t, v->items[i]);
		}
		tstr(t, v->type == J_OBJECT ? "}" : "]");
	}
	else if (v->type == J_BOOL) tstr(t, v->b ? "true" : "false");
	else if (v->type == J_INT) tfmt(t, "%lld", (long long)v->n);
	else if (v->type == J_STRING) tjson(t, v->s);
	else tstr(t, "null");
}
/* Parses the text made, and frees it. */
static jv *jtext(text_t *t) { jv *v = jparse(t->s); free(t->s); return v; }
static void jpush(jv *array, jv *item) { array->items = grow(array->items, array->count, sizeof *array->items); array->items[array->count++] = item; }
static void jremove(jv *array, int i) { jfree(array->items[i]); array->items[i] = array->items[--array->count]; }

/* ---------------------------------------------------------------- files */

/* The file's bytes, with a 0 after them, or NULL when it can't be read. */
static char *read_file(const char *path, int *size)
{
	text_t t = { 0 };
	char buf[8192];
	size_t n;
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	tput(&t, "", 0);
	while ((n = fread(buf, 1, sizeof buf, f)) > 0) tput(&t, buf, n);
	fclose(f);
	if (size) *size = (int)t.len;
	return t.s;
}
/* Writes a whole file at once: readers see the old file or the new one. */
static void write_file(const char *path, const void *data, size_t size)
{
	char tmp[4400];
	snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
	FILE *f = fopen(tmp, "wb");
	if (!f) return;
	if (size) fwrite(data, 1, size, f);
	if (fclose(f) == 0) rename(tmp, path);
}

/* ---------------------------------------------------------------- objects */

typedef struct attr {
	hdr_t h;
	char *name;
	char type;			/* 'i' signed, 'u' unsigned, 's' string or array of strings */
	int64_t i;
	uint64_t u;
	char **strs;
	uint32_t nstrs;
	struct attr **meta;
	uint32_t nmeta;
} attr_t;

typedef struct user user_t;
typedef struct {
	hdr_t h;
	char *name;
	user_t *owner;
	attr_t **attrs;
	uint32_t count;
	uint64_t freshness, uploaded;
} coll_t;

typedef struct { char *net, *id, *alias; int authenticated; } link_t;

typedef struct list list_t;
struct user {
	hdr_t h;
	int64_t avatar, client;
	char *nick, *email, *presence;
	uint64_t presence_time;
	coll_t **colls;
	int ncolls;
	link_t *links;
	int nlinks;
	int local, locked, friend_mask;
	uint64_t summary_loaded, public_loaded, private_loaded, uploaded;
	intptr_t queue;
	list_t *friends, *all_friends;
};

struct list { hdr_t h; user_t **users; int count; };

typedef struct {
	hdr_t h;
	int64_t id, sender, recipient;
	char *text;
	int subtype, priority, layer, acked, applied;
	uint64_t sent, duration;
	int64_t xp, hc, sc;
	char **item_ids;
	int *item_counts;
	int nitems;
	intptr_t award;
} msg_t;

typedef struct { hdr_t h; msg_t *msg; } award_t;

typedef struct {
	hdr_t h;
	char *channel_type, *recipient_type;
	int64_t channel_id, recipient;
	msg_t **msgs;
	int count, acks_pending, poll_now;
} queue_t;

typedef struct {
	hdr_t h;
	char *token, *app_key, *app_secret, *player_id, *alias, *email;
	int custom, state, network_id;
	char **friend_names, **friend_ids;
	int nfriends;
	char **pic_ids;
	unsigned char **pics;
	int *pic_sizes;
	int npics;
} iface_t;

typedef struct tour tour_t;
typedef struct round round_t;
typedef struct { hdr_t h; round_t *round; user_t **users; int64_t *scores; int count; } bracket_t;
struct round { hdr_t h; tour_t *tour; int number; bracket_t *mine; };
struct tour {
	hdr_t h;
	char *name, *param;
	int64_t min, max, join_start, join_end, play_start, play_end;
	int min_participants, max_participants, nrounds, nprizes;
	round_t **rounds;
	intptr_t *prizes;
};
typedef struct {
	hdr_t h;
	user_t *user;
	char **names, **values;
	int nparams;
	tour_t **lists[3];
	int counts[3];
} tmgr_t;

typedef struct { hdr_t h; char *object, *method, *message; } notify_t;
typedef struct { hdr_t h; char *alert, *button; } pushdetails_t;
typedef struct { hdr_t h; char **keys, **values; int count; } socialmsg_t;
typedef struct { hdr_t h; char *path; char **keys; uint64_t *digests; int count; } tamper_t;
typedef struct { hdr_t h; jv *root; } objectmap_t;
typedef struct { hdr_t h; int height, antialias; unsigned char *png; int size; } font_t;

/* ---------------------------------------------------------------- library state */

static void (*unity_send_message)(const char *object, const char *method, const char *message);

static struct {
	int started;
	char folder[4096], server[4096];
	char *key, *url, *receiver, *receiver_method;
	uint32_t poll_ms, cache_ms;
	double poll_elapsed_ms;
	char version[64];
	char install_id[40];
	uint64_t last_played;
	char **collection_names;
	int *collection_kinds;
	int ncollections;
	iface_t **ifaces;
	int nifaces;
	user_t *local;
	user_t **users;
	int nusers;
	queue_t **queues;
	int nqueues;
	tour_t **tours;
	int ntours;
	unsigned char *response;
	int response_size, content_locked;
	char *current_file;
	intptr_t connection;
	int dirty, tampered, stored_ok;
	jv *stored;
} S;
static int push_disabled;

static void notify(intptr_t object, const char *name, const char *args)
{
	char message[512];
	if (!unity_send_message || !S.receiver || !S.receiver[0]) return;
	snprintf(message, sizeof message, "%ld:%s%s%s", (long)object, name, args ? ":" : "", args ? args : "");
	unity_send_message(S.receiver, S.receiver_method, message);
}
static void notify_code(intptr_t object, const char *name, int code)
{
	char args[32];
	snprintf(args, sizeof args, "%d", code);
	notify(object, name, args);
}
static void notify_network(intptr_t object, const char *name, int code, int network)
{
	char args[48];
	snprintf(args, sizeof args, "%d:%d", code, network);
	notify(object, name, args);
}

/** Receives the player's UnitySendMessage from the engine when it loads this library. */
EXPORT void UnitySetSendMessage(void (*send)(const char *, const char *, const char *)) { unity_send_message = send; }

/* ---------------------------------------------------------------- attributes and collections */

static attr_t *attr_new(const char *name)
{
	attr_t *a = NEW(attr_t, K_ATTR);
	a->name = dupstr(name);
	a->type = 's';
	return a;
}
static void attr_set_string(attr_t *a, uint32_t index, const char *value)
{
	if (a->type != 's') { a->type = 's'; a->nstrs = 0; }
	if (index > a->nstrs) index = a->nstrs;
	if (index == a->nstrs) PUSH(a->strs, a->nstrs, dupstr(value));
	else setstr(&a->strs[index], value);
}
static char *attr_string(attr_t *a, uint32_t index)
{
	char b[32];
	if (a->type == 'i') { snprintf(b, sizeof b, "%lld", (long long)a->i); return dupstr(b); }
	if (a->type == 'u') { snprintf(b, sizeof b, "%llu", (unsigned long long)a->u); return dupstr(b); }
	return dupstr(index < a->nstrs ? a->strs[index] : "");
}
static int64_t attr_int(attr_t *a)
{
	if (a->type == 'i') return a->i;
	if (a->type == 'u') return (int64_t)a->u;
	return a->nstrs ? strtoll(a->strs[0], NULL, 10) : 0;
}
static attr_t *find_attr(attr_t **attrs, uint32_t count, const char *name)
{
	for (uint32_t i = 0; i < count; i++) if (streq(attrs[i]->name, name)) return attrs[i];
	return NULL;
}
/* Puts the attribute in the list, in place of one of the same name. */
static void put_attr(attr_t ***attrs, uint32_t *count, attr_t *a)
{
	for (uint32_t i = 0; i < *count; i++)
		if (streq((*attrs)[i]->name, a->name)) { (*attrs)[i] = a; return; }
	PUSH(*attrs, *count, a);
}

static int collection_kind(const char *name)
{
	for (int i = 0; i < S.ncollections; i++) if (streq(S.collection_names[i], name)) return S.collection_kinds[i];
	return KIND_PRIVATE;
}
static coll_t *find_coll(user_t *u, const char *name)
{
	for (int i = 0; u && i < u->ncolls; i++) if (streq(u->colls[i]->name, name)) return u->colls[i];
	return NULL;
}
static coll_t *need_coll(user_t *u, const char *name)
{
	coll_t *c = find_coll(u, name);
	if (!c) {
		c = NEW(coll_t, K_COLL);
		c->name = dupstr(name);
		c->owner = u;
		PUSH(u->colls, u->ncolls, c);
	}
	return c;
}
static void changed(coll_t *c)
{
	c->freshness = now_s();
	if (c->owner && c->owner->local) S.dirty = 1;
}

/* ---------------------------------------------------------------- users and their text form */

static user_t *user_new(int64_t avatar)
{
	user_t *u = NEW(user_t, K_USER);
	u->avatar = avatar;
	u->client = avatar;
	u->nick = dupstr("");
	u->email = dupstr("");
	u->presence = dupstr("");
	PUSH(S.users, S.nusers, u);
	return u;
}
static int64_t new_avatar_id(void) { return (int64_t)(random64() % 900000000000ULL) + 100000000000LL; }

static link_t *find_link(user_t *u, const char *net)
{
	for (int i = 0; u && i < u->nlinks; i++) if (streq(u->links[i].net, net)) return &u->links[i];
	return NULL;
}
static link_t *need_link(user_t *u, const char *net)
{
	link_t *l = find_link(u, net);
	if (!l) {
		link_t n = { dupstr(net), dupstr(""), dupstr(""), 0 };
		PUSH(u->links, u->nlinks, n);
		l = &u->links[u->nlinks - 1];
	}
	return l;
}
static iface_t *network(int id) { return (id >= 0 && id < S.nifaces) ? S.ifaces[id] : NULL; }
static link_t *network_link(user_t *u, int id) { iface_t *f = network(id); return f ? find_link(u, f->token) : NULL; }

static void attr_json(text_t *t, attr_t *a)
{
	tstr(t, "{\"n\":");
	tjson(t, a->name);
	if (a->type == 'i') { tstr(t, ",\"i\":\""); tfmt(t, "%lld", a->i); tstr(t, "\""); }
	else if (a->type == 'u') { tstr(t, ",\"u\":\""); tfmt(t, "%llu", (long long)a->u); tstr(t, "\""); }
	else {
		tstr(t, ",\"s\":[");
		for (uint32_t i = 0; i < a->nstrs; i++) { if (i) tstr(t, ","); tjson(t, a->strs[i]); }
		tstr(t, "]");
	}
	if (a->nmeta) {
		tstr(t, ",\"m\":[");
		for (uint32_t i = 0; i < a->nmeta; i++) { if (i) tstr(t, ","); attr_json(t, a->meta[i]); }
		tstr(t, "]");
	}
	tstr(t, "}");
}
static attr_t *attr_from_json(jv *v)
{
	jv *x;
	attr_t *a = attr_new(jstr(v, "n"));
	if ((x = jget(v, "i")) && x->type == J_STRING) { a->type = 'i'; a->i = strtoll(x->s, NULL, 10); }
	else if ((x = jget(v, "u")) && x->type == J_STRING) { a->type = 'u'; a->u = strtoull(x->s, NULL, 10); }
	else if ((x = jget(v, "s")) && x->type == J_ARRAY)
		for (int i = 0; i < x->count; i++) attr_set_string(a, (uint32_t)i, x->items[i]->type == J_STRING ? x->items[i]->s : "");
	if ((x = jget(v, "m")) && x->type == J_ARRAY)
		for (int i = 0; i < x->count; i++) PUSH(a->meta, a->nmeta, attr_from_json(x->items[i]));
	return a;
}
/* A user as text: identity, network links and the named collections (all of them when nnames is negative). */
static void user_json(text_t *t, user_t *u, char **names, int nnames)
{
	tstr(t, "{\"avatar\":");
	tfmt(t, "%lld", u->avatar);
	tstr(t, ",\"client\":");
	tfmt(t, "%lld", u->client);
	tstr(t, ",\"uploaded\":");
	tfmt(t, "%lld", (long long)u->uploaded);
	tstr(t, ",\"nick\":");
	tjson(t, u->nick);
	tstr(t, ",\"email\":");
	tjson(t, u->email);
	tstr(t, ",\"links\":[");
	for (int i = 0; i < u->nlinks; i++) {
		if (i) tstr(t, ",");
		tstr(t, "{\"net\":");
		tjson(t, u->links[i].net);
		tstr(t, ",\"id\":");
		tjson(t, u->links[i].id);
		tstr(t, ",\"alias\":");
		tjson(t, u->links[i].alias);
		tstr(t, "}");
	}
	tstr(t, "],\"collections\":[");
	int first = 1;
	for (int i = 0; i < u->ncolls; i++) {
		coll_t *c = u->colls[i];
		int wanted = nnames < 0;
		for (int k = 0; !wanted && names && k < nnames; k++) wanted = streq(names[k], c->name);
		if (!wanted) continue;
		if (!first) tstr(t, ",");
		first = 0;
		tstr(t, "{\"name\":");
		tjson(t, c->name);
		tstr(t, ",\"attributes\":[");
		for (uint32_t k = 0; k < c->count; k++) { if (k) tstr(t, ","); attr_json(t, c->attrs[k]); }
		tstr(t, "]}");
	}
	tstr(t, "]}");
}
static void user_identity_from_json(user_t *u, jv *v)
{
	jv *links = jget(v, "links");
	u->avatar = (int64_t)jnum(v, "avatar");
	u->client = (int64_t)jnum(v, "client");
	u->uploaded = jnum(v, "uploaded");
	setstr(&u->nick, jstr(v, "nick"));
	setstr(&u->email, jstr(v, "email"));
	for (int i = 0; links && links->type == J_ARRAY && i < links->count; i++) {
		link_t *l = need_link(u, jstr(links->items[i], "net"));
		setstr(&l->id, jstr(links->items[i], "id"));
		setstr(&l->alias, jstr(links->items[i], "alias"));
	}
}
/* The user's collections of the kinds up to kind (summary, public, private: all) from the text. */
static void user_collections_from_json(user_t *u, jv *v, int kind)
{
	jv *colls = jget(v, "collections");
	for (int i = 0; colls && colls->type == J_ARRAY && i < colls->count; i++) {
		jv *attrs = jget(colls->items[i], "attributes");
		if (collection_kind(jstr(colls->items[i], "name")) > kind) continue;
		coll_t *c = need_coll(u, jstr(colls->items[i], "name"));
		for (int k = 0; attrs && attrs->type == J_ARRAY && k < attrs->count; k++)
			put_attr(&c->attrs, &c->count, attr_from_json(attrs->items[k]));
		c->freshness = now_s();
	}
}

/* ---------------------------------------------------------------- the data file */

static void data_path(char *path, size_t size, const char *file) { snprintf(path, size, "%s/%s", S.folder, file); }

/* First line: the install id, the last time played and the local user as text; second line: its digest. */
static void save(void)
{
	char path[4300];
	text_t t = { 0 };
	if (!S.started || !S.local) return;
	tstr(&t, "{\"install\":");
	tjson(&t, S.install_id);
	tstr(&t, ",\"lastPlayed\":");
	tfmt(&t, "%llu", (long long)now_s());
	tstr(&t, ",\"user\":");
	user_json(&t, S.local, NULL, -1);
	tstr(&t, "}\n");
	tfmt(&t, "%016llx\n", (long long)fnv(FNV_START, t.s, t.len - 1));
	data_path(path, sizeof path, "ngserv_user.dat");
	write_file(path, t.s, t.len);
	free(t.s);
	S.dirty = 0;
}

/* Reads the data file; a digest that does not match the text marks the data as tampered. */
static void load_stored(void)
{
	char path[4300];
	jfree(S.stored);
	S.stored = NULL;
	S.tampered = 0;
	S.stored_ok = 0;
	data_path(path, sizeof path, "ngserv_user.dat");
	char *text = read_file(path, NULL);
	if (!text) return;
	char *newline = strchr(text, '\n');
	if (newline) {
		*newline = 0;
		unsigned long long digest = strtoull(newline + 1, NULL, 16);
		if (digest == fnv(FNV_START, text, strlen(text))) S.stored = jparse(text);
	}
	S.tampered = (S.stored == NULL);
	S.stored_ok = (S.stored != NULL);
	free(text);
}

/* ---------------------------------------------------------------- the server's data */

/*
 * ngserv_server.json in the server's folder: the next message id; the users, each the device that
 * last sent the account's save and the account as text (identity, network links, every
 * collection, the time it was sent); the links from a network id to its account's avatar; the
 * messages waiting for their recipients; the tournament entries (tournament, round, avatar,
 * score). A request reads it under a lock that every process sharing the folder takes, and writes
 * it back when it changed it; no notification is sent while the lock is held.
 */
static struct { int fd, changed; jv *data, *users, *links, *messages, *entries; } D;

static void server_path(char *path, size_t size, const char *file) { snprintf(path, size, "%s/%s", S.server, file); }
static void db_open(void)
{
	char path[4300];
	server_path(path, sizeof path, ".lock");
	D.fd = open(path, O_RDWR | O_CREAT, 0666);
	if (D.fd >= 0) flock(D.fd, LOCK_EX);
	server_path(path, sizeof path, "ngserv_server.json");
	char *text = read_file(path, NULL);
	D.data = jparse(text);
	free(text);
	if (!jget(D.data, "entries")) {
		jfree(D.data);
		D.data = jparse("{\"next\":1,\"users\":[],\"links\":[],\"messages\":[],\"entries\":[]}");
	}
	D.users = jget(D.data, "users");
	D.links = jget(D.data, "links");
	D.messages = jget(D.data, "messages");
	D.entries = jget(D.data, "entries");
	D.changed = 0;
}
static void db_close(void)
{
	char path[4300];
	if (D.changed) {
		text_t t = { 0 };
		jwrite(&t, D.data);
		server_path(path, sizeof path, "ngserv_server.json");
		write_file(path, t.s, t.len);
		free(t.s);
	}
	jfree(D.data);
	D.data = NULL;
	if (D.fd >= 0) close(D.fd);
}
/* The place of the account's record, {"device", "user"}, or -1. */
static int user_at(int64_t avatar)
{
	for (int i = 0; avatar && i < D.users->count; i++)
		if ((int64_t)jnum(jget(D.users->items[i], "user"), "avatar") == avatar) return i;
	return -1;
}
static jv *db_user(int64_t avatar) { int i = user_at(avatar); return i >= 0 ? D.users->items[i] : NULL; }
/* The place of the network id's link to its account, or -1. */
static int link_at(const char *net, const char *id)
{
	for (int i = 0; i < D.links->count; i++)
		if (streq(jstr(D.links->items[i], "net"), net) && streq(jstr(D.links->items[i], "id"), id)) return i;
	return -1;
}
/* The avatar of the account the network id belongs to, or 0. */
static int64_t db_link(const char *net, const char *id) { int i = link_at(net, id); return i >= 0 ? (int64_t)jnum(D.links->items[i], "avatar") : 0; }
static void db_set_link(const char *net, const char *id, int64_t avatar)
{
	text_t t = { 0 };
	int i = link_at(net, id);
	if (i >= 0) jremove(D.links, i);
	tstr(&t, "{\"net\":");
	tjson(&t, net);
	tstr(&t, ",\"id\":");
	tjson(&t, id);
	tfmt(&t, ",\"avatar\":%lld}", avatar);
	jpush(D.links, jtext(&t));
	D.changed = 1;
}
/* The user's account on the server, as this device has it. */
static void db_put(user_t *u)
{
	text_t t = { 0 };
	tstr(&t, "{\"device\":");
	tjson(&t, S.install_id);
	tstr(&t, ",\"user\":");
	user_json(&t, u, NULL, -1);
	tstr(&t, "}");
	int i = user_at(u->avatar);
	if (i >= 0) jremove(D.users, i);
	jpush(D.users, jtext(&t));
	D.changed = 1;
}
/* The user's network ids, each naming the user's account on the server; with save, its save too. */
static void db_put_account(user_t *u, int save)
{
	db_open();
	if (save) db_put(u);
	for (int i = 0; i < u->nlinks; i++) if (u->links[i].id[0]) db_set_link(u->links[i].net, u->links[i].id, u->avatar);
	db_close();
}
/* The account's save was sent from another device after this device's copy. */
static int saved_elsewhere(jv *rec, user_t *u)
{
	return rec && !streq(jstr(rec, "device"), S.install_id) && jnum(jget(rec, "user"), "uploaded") > u->uploaded;
}
/* A user of the run with the server's data of the account: its identity and the collections up to kind. */
static user_t *server_user(user_t *u, jv *rec, int kind)
{
	if (rec) {
		user_identity_from_json(u, jget(rec, "user"));
		user_collections_from_json(u, jget(rec, "user"), kind);
	}
	return u;
}
/* The run's user for another player's avatar, made on first sight, with the server's data up to kind. */
static user_t *remote_user(int64_t avatar, int kind)
{
	for (int i = 0; i < S.nusers; i++)
		if (!S.users[i]->local && S.users[i]->avatar == avatar) return server_user(S.users[i], db_user(avatar), kind);
	return server_user(user_new(avatar), db_user(avatar), kind);
}

/* ---------------------------------------------------------------- start and stop */

static void free_object(hdr_t *h)
{
	switch (h->kind) {
	case K_ATTR: {
		attr_t *a = (attr_t *)h;
		free(a->name);
		for (uint32_t i = 0; i < a->nstrs; i++) free(a->strs[i]);
		free(a->strs);
		free(a->meta);
		break;
	}
	case K_COLL: free(((coll_t *)h)->name); free(((coll_t *)h)->attrs); break;
	case K_USER: {
		user_t *u = (user_t *)h;
		free(u->nick); free(u->email); free(u->presence); free(u->colls);
		for (int i = 0; i < u->nlinks; i++) { free(u->links[i].net); free(u->links[i].id); free(u->links[i].alias); }
		free(u->links);
		break;
	}
	case K_LIST: free(((list_t *)h)->users); break;
	case K_MSG: {
		msg_t *m = (msg_t *)h;
		free(m->text);
		for (int i = 0; i < m->nitems; i++) free(m->item_ids[i]);
		free(m->item_ids); free(m->item_counts);
		break;
	}
	case K_QUEUE: free(((queue_t *)h)->channel_type); free(((queue_t *)h)->recipient_type); free(((queue_t *)h)->msgs); break;
	case K_IFACE: {
		iface_t *f = (iface_t *)h;
		free(f->token); free(f->app_key); free(f->app_secret); free(f->player_id); free(f->alias); free(f->email);
		for (int i = 0; i < f->nfriends; i++) { free(f->friend_names[i]); free(f->friend_ids[i]); }
		for (int i = 0; i < f->npics; i++) { free(f->pic_ids[i]); free(f->pics[i]); }
		free(f->friend_names); free(f->friend_ids); free(f->pic_ids); free(f->pics); free(f->pic_sizes);
		break;
	}
	case K_TMGR: {
		tmgr_t *m = (tmgr_t *)h;
		for (int i = 0; i < m->nparams; i++) { free(m->names[i]); free(m->values[i]); }
		free(m->names); free(m->values);
		for (int i = 0; i < 3; i++) free(m->lists[i]);
		break;
	}
	case K_TOUR: free(((tour_t *)h)->name); free(((tour_t *)h)->param); free(((tour_t *)h)->rounds); free(((tour_t *)h)->prizes); break;
	case K_BRACKET: free(((bracket_t *)h)->users); free(((bracket_t *)h)->scores); break;
	case K_NOTIFY: free(((notify_t *)h)->object); free(((notify_t *)h)->method); free(((notify_t *)h)->message); break;
	case K_PUSHDETAILS: free(((pushdetails_t *)h)->alert); free(((pushdetails_t *)h)->button); break;
	case K_SOCIALMSG: {
		socialmsg_t *m = (socialmsg_t *)h;
		for (int i = 0; i < m->count; i++) { free(m->keys[i]); free(m->values[i]); }
		free(m->keys); free(m->values);
		break;
	}
	case K_TAMPER: {
		tamper_t *t = (tamper_t *)h;
		for (int i = 0; i < t->count; i++) free(t->keys[i]);
		free(t->keys); free(t->digests); free(t->path);
		break;
	}
	case K_OBJECTMAP: jfree(((objectmap_t *)h)->root); break;
	case K_FONT: free(((font_t *)h)->png); break;
	}
	untrack(h->handle);
	free(h);
}

/* Frees an object that a wrapper owns, from the wrapper's finalizer. */
static void release(intptr_t id, int kind)
{
	pthread_mutex_lock(&freeing);
	hdr_t *h = object_of(id, kind);
	if (h) free_object(h);
	pthread_mutex_unlock(&freeing);
}

/* Frees every object of the library's run; the independent ones (object maps, fonts, digest stores, push details) stay. */
static void clear_session(void)
{
	pthread_mutex_lock(&freeing);
	for (intptr_t id = 1; id < next_handle; id++) {
		hdr_t *h = object_of(id, 0);
		if (h && h->session) free_object(h);
	}
	pthread_mutex_unlock(&freeing);
	for (int i = 0; i < S.ncollections; i++) free(S.collection_names[i]);
	free(S.collection_names); free(S.collection_kinds); free(S.ifaces); free(S.users); free(S.queues);
	free(S.tours); free(S.response); free(S.current_file);
	free(S.key); free(S.url); free(S.receiver); free(S.receiver_method);
	jfree(S.stored);
	memset(&S, 0, sizeof S);
}

static void make_folder(const char *path)
{
	char p[4096];
	snprintf(p, sizeof p, "%s", path);
	for (char *s = p + 1; *s; s++)
		if (*s == '/') { *s = 0; mkdir(p, 0777); *s = '/'; }
	mkdir(p, 0777);
}

/**
 * Starts the library with the device's files in dataFolder and the server's in NGSERV_DATA_DIR, or
 * else in dataFolder/ngserv. A second call changes nothing, unless the folder is another one: that
 * is a new run, as after NGS_Destroy.
 */
EXPORT void NGS_Init(const char *dataFolder)
{
	const char *folder = (dataFolder && dataFolder[0]) ? dataFolder : ".";
	const char *server = getenv("NGSERV_DATA_DIR");
	if (S.started && streq(S.folder, folder)) return;
	if (S.started) {
		save();
		clear_session();
	}
	snprintf(S.folder, sizeof S.folder, "%s", folder);
	if (server && server[0]) snprintf(S.server, sizeof S.server, "%s", server);
	else snprintf(S.server, sizeof S.server, "%s/ngserv", folder);
	make_folder(S.folder);
	make_folder(S.server);
	S.started = 1;
	S.poll_ms = 120000;
	S.cache_ms = 200000;
	S.connection = HANDLE(NEW(hdr_t, K_CONN));
	load_stored();
	if (S.stored) {
		snprintf(S.install_id, sizeof S.install_id, "%s", jstr(S.stored, "install"));
		S.last_played = jnum(S.stored, "lastPlayed");
	}
	if (!S.install_id[0]) snprintf(S.install_id, sizeof S.install_id, "%016llx", (unsigned long long)random64());
}

/** Saves the local user and frees everything of this run. */
EXPORT void NGS_Destroy(void)
{
	if (!S.started) return;
	save();
	clear_session();
}

EXPORT void NGS_Pause(void) { save(); }
EXPORT void NGS_Resume(void) { for (int i = 0; i < S.nqueues; i++) S.queues[i]->poll_now = 1; }
EXPORT void NGS_SetKey(const char *key) { if (S.started) setstr(&S.key, key); }
EXPORT void NGS_SetServerURL(const char *url) { if (S.started) setstr(&S.url, url); }
EXPORT void NGS_SetMessagePollPeriod(uint32_t ms) { S.poll_ms = ms; }
EXPORT void NGS_SetCacheRefreshThreshold(uint32_t ms) { S.cache_ms = ms; }
EXPORT void NGS_SetDefaultNotificationReceiver(const char *object, const char *method)
{
	if (!S.started) return;
	setstr(&S.receiver, object);
	setstr(&S.receiver_method, method);
}
EXPORT void NGS_RegisterCollection(const char *name, int kind)
{
	if (!S.started) return;
	for (int i = 0; i < S.ncollections; i++)
		if (streq(S.collection_names[i], name)) { S.collection_kinds[i] = kind; return; }
	S.collection_kinds = grow(S.collection_kinds, S.ncollections, sizeof(int));
	S.collection_kinds[S.ncollections] = kind;
	PUSH(S.collection_names, S.ncollections, dupstr(name));
}
EXPORT void NGS_GetInstallID(char *buf, int buflen) { copyout(buf, buflen, S.install_id); }
EXPORT void NGS_SetClientVersion(const char *major, const char *minor, const char *micro)
{
	snprintf(S.version, sizeof S.version, "%s.%s.%s", major ? major : "0", minor ? minor : "0", micro ? micro : "0");
}
/* The version SetClientVersion gave, else the app's version as the device knows it: the setting GAME_CLIENT_VERSION. */
static const char *client_version(void)
{
	const char *setting = getenv("GAME_CLIENT_VERSION");
	return S.version[0] ? S.version : (setting && setting[0]) ? setting : "0.0.0";
}
EXPORT void NGS_GetClientVersion(char *buf, int buflen) { copyout(buf, buflen, client_version()); }
EXPORT void NGS_GetPluginLibraryVersion(char *buf, int buflen) { copyout(buf, buflen, "ngserv stand-in 1.0"); }
EXPORT uint64_t NGS_GetLastTimePlayedTimestamp(void) { return S.last_played; }
EXPORT intptr_t NGS_GetGlobalConnection(void) { return S.connection; }
EXPORT int64_t NGSConnection_GetNetworkCurrentTimeMS(intptr_t connection) { (void)connection; return now_ms(); }

static int authenticated(user_t *u, int network_id)
{
	for (int i = 0; u && i < u->nlinks; i++) {
		if (!u->links[i].authenticated) continue;
		if (network_id < 0) return 1;
		iface_t *f = network(network_id);
		if (f && streq(f->token, u->links[i].net)) return 1;
	}
	return 0;
}
EXPORT int NGS_GetNetworkConnectionState(void) { return authenticated(S.local, -1) ? NET_ONLINE : NET_OFFLINE; }

/* ---------------------------------------------------------------- platform and social networks */

static iface_t *iface_of(intptr_t h) { return object_of(h, K_IFACE); }
static char *iface_text(const char *s) { return dupstr(s); }

EXPORT int NGSPlatform_isGameCenterAvailable(void) { return 0; }
EXPORT intptr_t NGSPlatform_getSocialInterface(int type) { return HANDLE(network(type)); }
EXPORT int NGSPlatform_getNumSocialInterfaces(void) { return S.nifaces; }
EXPORT intptr_t NGSPlatform_createSocialInterface(const char *typeToken, int customInterface)
{
	iface_t *f;
	if (!S.started) return 0;
	f = NEW(iface_t, K_IFACE);
	f->token = dupstr(typeToken);
	f->custom = customInterface;
	f->app_key = dupstr(""); f->app_secret = dupstr(""); f->player_id = dupstr(""); f->alias = dupstr(""); f->email = dupstr("");
	f->network_id = -1;
	return HANDLE(f);
}
/** The network id of the interface: its place among the added interfaces. */
EXPORT int NGSPlatform_addSocialInterface(intptr_t h)
{
	iface_t *f = iface_of(h);
	if (!f) return -1;
	if (f->network_id < 0) {
		f->network_id = S.nifaces;
		PUSH(S.ifaces, S.nifaces, f);
	}
	return f->network_id;
}
EXPORT void NGSPlatform_showGenericAlertPopup(const char *message) { fprintf(stderr, "ngserv alert: %s\n", message ? message : ""); }

EXPORT void NGSSocialInterface_setAppID(intptr_t h, const char *key, const char *secret)
{
	iface_t *f = iface_of(h);
	if (f) { setstr(&f->app_key, key); setstr(&f->app_secret, secret); }
}
EXPORT int NGSSocialInterface_getConnectionState(intptr_t h) { iface_t *f = iface_of(h); return f ? f->state : SC_IDLE; }
EXPORT char *NGSSocialInterface_getPlayerID(intptr_t h) { iface_t *f = iface_of(h); return iface_text(f ? f->player_id : ""); }
EXPORT char *NGSSocialInterface_getPlayerAlias(intptr_t h) { iface_t *f = iface_of(h); return iface_text(f ? f->alias : ""); }
EXPORT char *NGSSocialInterface_getPlayerEmail(intptr_t h) { iface_t *f = iface_of(h); return iface_text(f ? f->email : ""); }
EXPORT char *NGSSocialInterface_getSocialNetworkAuthority(intptr_t h) { iface_t *f = iface_of(h); return iface_text(f ? f->token : ""); }
EXPORT int NGSSocialInterface_getFriendsCount(intptr_t h) { iface_t *f = iface_of(h); return f ? f->nfriends : 0; }
EXPORT char *NGSSocialInterface_getFriendIDAtIndex(intptr_t h, int i)
{
	iface_t *f = iface_of(h);
	return iface_text(f && i >= 0 && i < f->nfriends ? f->friend_ids[i] : "");
}
EXPORT char *NGSSocialInterface_getFriendNameAtIndex(intptr_t h, int i)
{
	iface_t *f = iface_of(h);
	return iface_text(f && i >= 0 && i < f->nfriends ? f->friend_names[i] : "");
}
/** A friend on this network; the same id twice is one friend. */
EXPORT int NGSSocialInterface_addFriend(intptr_t h, const char *name, const char *id)
{
	iface_t *f = iface_of(h);
	if (!f || !id || !id[0]) return 0;
	for (int i = 0; i < f->nfriends; i++) if (streq(f->friend_ids[i], id)) return 0;
	PUSH(f->friend_names, f->nfriends, dupstr(name));
	f->nfriends--;
	PUSH(f->friend_ids, f->nfriends, dupstr(id));
	return 1;
}
EXPORT int NGSSocialInterface_setAlias(intptr_t h, const char *alias) { iface_t *f = iface_of(h); if (!f) return 0; setstr(&f->alias, alias); return 1; }
EXPORT int NGSSocialInterface_setId(intptr_t h, const char *id) { iface_t *f = iface_of(h); if (!f) return 0; setstr(&f->player_id, id); return 1; }
EXPORT int NGSSocialInterface_setEmail(intptr_t h, const char *email) { iface_t *f = iface_of(h); if (!f) return 0; setstr(&f->email, email); return 1; }

static void social_log(intptr_t h, const char *what, const char *detail)
{
	iface_t *f = iface_of(h);
	fprintf(stderr, "ngserv %s: %s %s\n", f ? f->token : "?", what, detail ? detail : "");
}
EXPORT void NGSSocialInterface_showLeaderboard(intptr_t h) { social_log(h, "leaderboard shown", NULL); }
EXPORT void NGSSocialInterface_showAchievement(intptr_t h) { social_log(h, "achievements shown", NULL); }
EXPORT void NGSSocialInterface_showFriendRequestScreen(intptr_t h) { social_log(h, "friend request screen shown", NULL); }
EXPORT void NGSSocialInterface_reportAchievement(intptr_t h, int percent, const char *id)
{
	char d[512];
	snprintf(d, sizeof d, "%s %d%%", id ? id : "", percent);
	social_log(h, "achievement reported", d);
}
EXPORT void NGSSocialInterface_reportScore(intptr_t h, int score, const char *category)
{
	char d[512];
	snprintf(d, sizeof d, "%s %d", category ? category : "", score);
	social_log(h, "score reported", d);
}
EXPORT intptr_t NGSSocialInterface_CreateSocialNetworkMessage(intptr_t h)
{
	return iface_of(h) ? HANDLE(make(sizeof(socialmsg_t), K_SOCIALMSG, 0)) : 0;
}
EXPORT void WELBELIXSocialMessage_Delete(intptr_t h) { release(h, K_SOCIALMSG); }
EXPORT int WELBELIXSocialMessage_SetParam(intptr_t h, const char *key, const char *value)
{
	socialmsg_t *m = object_of(h, K_SOCIALMSG);
	if (!m) return 0;
	for (int i = 0; i < m->count; i++) if (streq(m->keys[i], key)) { setstr(&m->values[i], value); return 1; }
	PUSH(m->keys, m->count, dupstr(key));
	m->count--;
	PUSH(m->values, m->count, dupstr(value));
	return 1;
}
EXPORT void NGSSocialInterface_postMessage(intptr_t h, intptr_t message)
{
	socialmsg_t *m = object_of(message, K_SOCIALMSG);
	for (int i = 0; m && i < m->count; i++) social_log(h, m->keys[i], m->values[i]);
	social_log(h, "message posted", NULL);
}
EXPORT void NGSSocialInterface_postMessage2(intptr_t h, const char *message, intptr_t user, const char *link, const char *linkText, const char *imageUrl)
{
	(void)user; (void)link; (void)linkText; (void)imageUrl;
	social_log(h, "message posted", message);
}
EXPORT void NGSSocialInterface_postInvitation(intptr_t h, const char *message, const char *friendId, const char *link, const char *linkName,
	const char *linkCaption, const char *linkDescription, const char *imageUrl, const char *privacy)
{
	(void)link; (void)linkName; (void)linkCaption; (void)linkDescription; (void)imageUrl; (void)privacy;
	char d[1024];
	snprintf(d, sizeof d, "to %s: %s", friendId ? friendId : "", message ? message : "");
	social_log(h, "invitation posted", d);
}
EXPORT int NGSSocialInterface_isMessageToAll(intptr_t h) { (void)h; return 0; }
/** No picture can be fetched without a network: the request is taken and no picture arrives. */
EXPORT int NGSSocialInterface_requestFriendPicWithID(intptr_t h, const char *uid, const char *type) { (void)uid; (void)type; return iface_of(h) != NULL; }
EXPORT int NGSSocialInterface_getFriendPicWithID(intptr_t h, const char *uid, unsigned char *data)
{
	iface_t *f = iface_of(h);
	for (int i = 0; f && i < f->npics; i++)
		if (streq(f->pic_ids[i], uid)) {
			if (data) memcpy(data, f->pics[i], (size_t)f->pic_sizes[i]);
			return f->pic_sizes[i];
		}
	return 0;
}
EXPORT void NGSSocialInterface_freeFriendPicWithID(intptr_t h, const char *uid)
{
	iface_t *f = iface_of(h);
	for (int i = 0; f && i < f->npics; i++)
		if (streq(f->pic_ids[i], uid)) {
			free(f->pic_ids[i]); free(f->pics[i]);
			f->npics--;
			f->pic_ids[i] = f->pic_ids[f->npics]; f->pics[i] = f->pics[f->npics]; f->pic_sizes[i] = f->pic_sizes[f->npics];
			return;
		}
}
EXPORT void NGSSocialInterface_freeAllFriendPics(intptr_t h)
{
	iface_t *f = iface_of(h);
	while (f && f->npics) NGSSocialInterface_freeFriendPicWithID(h, f->pic_ids[0]);
}

/* ---------------------------------------------------------------- users */

static user_t *user_of(intptr_t h) { return object_of(h, K_USER); }

/** The user of this device, with the identity and collections kept in the data file. */
EXPORT intptr_t NGS_CreateLocalUser(void)
{
	if (!S.started) return 0;
	if (!S.local) {
		jv *stored = jget(S.stored, "user");
		S.local = user_new(0);
		S.local->local = 1;
		if (stored) {
			user_identity_from_json(S.local, stored);
			user_collections_from_json(S.local, stored, KIND_PRIVATE);
		}
	}
	return HANDLE(S.local);
}

/** True when the stored data loaded; data whose digest does not match is dropped and reported as tampered. */
EXPORT int NGSUser_InitializeAttributesFromStorage(intptr_t h)
{
	user_t *u = user_of(h);
	if (!u || !u->local) return 0;
	if (S.tampered) notify_code(h, "ReceiveNotifyTamperingDetected", SO_FAILED);
	return S.stored_ok;
}

EXPORT int64_t NGSUser_GetClientID(intptr_t h) { user_t *u = user_of(h); return u ? u->client : 0; }
EXPORT int64_t NGSUser_GetAvatarID(intptr_t h) { user_t *u = user_of(h); return u ? u->avatar : 0; }
EXPORT void NGSUser_GetNickName(intptr_t h, char *buf, int buflen) { user_t *u = user_of(h); copyout(buf, buflen, u ? u->nick : ""); }
EXPORT void NGSUser_SetNickName(intptr_t h, const char *nick)
{
	user_t *u = user_of(h);
	if (!u) return;
	setstr(&u->nick, nick);
	if (u->local) S.dirty = 1;
}
EXPORT char *NGSUser_GetEmail(intptr_t h, char *buf, int buflen)
{
	user_t *u = user_of(h);
	copyout(buf, buflen, u ? u->email : "");
	return dupstr(u ? u->email : "");
}
static void take_account(user_t *u, user_t *o);
/**
 * The device goes on as that user's account (the choice on an avatar conflict or a user change):
 * the local user takes the account (take_account), and its network ids name that account on the
 * server. The local user itself is the default already.
 */
EXPORT void NGSUser_SetAsDefaultUser(intptr_t h)
{
	user_t *o = user_of(h), *u = S.local;
	if (!o || !u || o == u || o->local) return;
	take_account(u, o);
	db_put_account(u, 0);
}
EXPORT int NGSUser_IsLocked(intptr_t h) { user_t *u = user_of(h); return u ? u->locked : 0; }
EXPORT void NGSUser_SetLocked(intptr_t h, int locked) { user_t *u = user_of(h); if (u) u->locked = locked; }
EXPORT int NGSUser_IsLocalUser(intptr_t h) { user_t *u = user_of(h); return u ? u->local : 0; }
EXPORT void NGSUser_GetIDForSocialNetwork(intptr_t h, int network_id, char *buf, int buflen)
{
	link_t *l = network_link(user_of(h), network_id);
	copyout(buf, buflen, l ? l->id : "");
}
EXPORT void NGSUser_GetAliasForSocialNetwork(intptr_t h, int network_id, char *buf, int buflen)
{
	link_t *l = network_link(user_of(h), network_id);
	copyout(buf, buflen, l ? l->alias : "");
}
EXPORT uint64_t NGSUser_GetPrivateDataFreshness(intptr_t h) { user_t *u = user_of(h); return u ? u->private_loaded : 0; }
EXPORT uint64_t NGSUser_GetPublicDataFreshness(intptr_t h) { user_t *u = user_of(h); return u ? u->public_loaded : 0; }
EXPORT uint64_t NGSUser_GetSummaryDataFreshness(intptr_t h) { user_t *u = user_of(h); return u ? u->summary_loaded : 0; }
EXPORT uint64_t NGSUser_GetLastUploadedTimestamp(intptr_t h) { user_t *u = user_of(h); return u ? u->uploaded : 0; }
EXPORT int NGSUser_RegisterDelegate(intptr_t h, const char *name) { (void)name; return user_of(h) ? DE_NO_ERROR : DE_INVALID_OBJECT; }
EXPORT int NGSUser_UnregisterDelegate(intptr_t h, const char *name) { (void)name; return user_of(h) ? DE_NO_ERROR : DE_INVALID_OBJECT; }

static attr_t *user_attr(intptr_t h, const char *name, const char *collection, int *error)
{
	user_t *u = user_of(h);
	coll_t *c = find_coll(u, collection);
	attr_t *a = c ? find_attr(c->attrs, c->count, name) : NULL;
	*error = !c ? AT_COLLECTION_NOT_FOUND : !a ? AT_NOT_FOUND : AT_NONE;
	return a;
}
/* The attribute to write, made in its collection when missing. */
static attr_t *writable_attr(intptr_t h, const char *name, const char *collection)
{
	user_t *u = user_of(h);
	if (!u || !name) return NULL;
	coll_t *c = need_coll(u, collection);
	attr_t *a = find_attr(c->attrs, c->count, name);
	if (!a) {
		a = attr_new(name);
		PUSH(c->attrs, c->count, a);
	}
	changed(c);
	return a;
}
EXPORT int NGSUser_SetIntegerAttributeValue(intptr_t h, const char *name, int64_t value, int ordered, const char *collection)
{
	(void)ordered;
	attr_t *a = writable_attr(h, name, collection);
	if (!a) return AT_VALUE_INVALID;
	a->type = 'i';
	a->i = value;
	return AT_NONE;
}
EXPORT int NGSUser_SetUIntegerAttributeValue(intptr_t h, const char *name, uint64_t value, int ordered, const char *collection)
{
	(void)ordered;
	attr_t *a = writable_attr(h, name, collection);
	if (!a) return AT_VALUE_INVALID;
	a->type = 'u';
	a->u = value;
	return AT_NONE;
}
EXPORT int NGSUser_SetStringAttributeValue(intptr_t h, const char *name, const char *value, const char *collection)
{
	attr_t *a = writable_attr(h, name, collection);
	if (!a) return AT_VALUE_INVALID;
	for (uint32_t i = 0; a->type == 's' && i < a->nstrs; i++) free(a->strs[i]);
	a->type = 's';
	a->nstrs = 0;
	attr_set_string(a, 0, value);
	return AT_NONE;
}
EXPORT int NGSUser_GetIntegerAttributeValue(intptr_t h, const char *name, int64_t *out, const char *collection)
{
	int error;
	attr_t *a = user_attr(h, name, collection, &error);
	if (a && out) *out = attr_int(a);
	return error;
}
EXPORT int NGSUser_GetUIntegerAttributeValue(intptr_t h, const char *name, uint64_t *out, const char *collection)
{
	int error;
	attr_t *a = user_attr(h, name, collection, &error);
	if (a && out) *out = (a->type == 'u') ? a->u : (uint64_t)attr_int(a);
	return error;
}
EXPORT int NGSUser_GetUtfStringAttributeValue(intptr_t h, const char *name, char *buf, int buflen, const char *collection)
{
	int error;
	attr_t *a = user_attr(h, name, collection, &error);
	if (a) { char *s = attr_string(a, 0); copyout(buf, buflen, s); free(s); }
	return error;
}
EXPORT int NGSUser_GetAttribute(intptr_t h, const char *name, intptr_t *out, const char *collection)
{
	int error;
	attr_t *a = user_attr(h, name, collection, &error);
	if (out) *out = HANDLE(a);
	return error;
}
EXPORT int NGSUser_AddAttribute(intptr_t h, intptr_t attribute, const char *collection)
{
	user_t *u = user_of(h);
	attr_t *a = object_of(attribute, K_ATTR);
	if (!u || !a) return AT_VALUE_INVALID;
	coll_t *c = need_coll(u, collection);
	put_attr(&c->attrs, &c->count, a);
	changed(c);
	return AT_NONE;
}
EXPORT intptr_t NGSUser_GetCollection(intptr_t h, const char *name) { return HANDLE(find_coll(user_of(h), name)); }
EXPORT intptr_t NGSUser_CreateCollection(intptr_t h, const char *name, int shared)
{
	user_t *u = user_of(h);
	(void)shared;
	return u ? HANDLE(need_coll(u, name)) : 0;
}
EXPORT char *NGSUser_GetUserAsString(intptr_t h, char **names, int count)
{
	text_t t = { 0 };
	user_t *u = user_of(h);
	if (!u) return dupstr("");
	user_json(&t, u, names, count);
	return t.s;
}
EXPORT intptr_t NGSRemoteUser_GetUserFromStream(const char *text)
{
	jv *v = jparse(text);
	user_t *u;
	if (!S.started || !v || v->type != J_OBJECT) { jfree(v); return 0; }
	u = NEW(user_t, K_USER);
	u->nick = dupstr(""); u->email = dupstr(""); u->presence = dupstr("");
	user_identity_from_json(u, v);
	user_collections_from_json(u, v, KIND_PRIVATE);
	jfree(v);
	return HANDLE(u);
}

/* Other players' collections up to kind, as the server has them. */
static void fetch(user_t **users, int count, int kind)
{
	db_open();
	for (int i = 0; i < count; i++) if (!users[i]->local) server_user(users[i], db_user(users[i]->avatar), kind);
	db_close();
}
/* The kinds of collection a load brings: summary, public (with summary) or all of the user's. */
static void loaded(user_t *u, int kind, const char *notification)
{
	uint64_t now = now_s();
	for (int i = 0; i < u->ncolls; i++)
		if (collection_kind(u->colls[i]->name) <= kind) u->colls[i]->freshness = now;
	if (kind >= KIND_SUMMARY) u->summary_loaded = now;
	if (kind >= KIND_PUBLIC) u->public_loaded = now;
	if (kind >= KIND_PRIVATE) u->private_loaded = now;
	u->h.last_read = SO_SUCCESS;
	notify_code(u->h.handle, notification, SO_SUCCESS);
}
EXPORT int NGSUser_LoadSummaryDataFromServer(intptr_t h)
{
	user_t *u = user_of(h);
	if (!u) return SO_INVALID_OBJECT;
	fetch(&u, 1, KIND_SUMMARY);
	loaded(u, KIND_SUMMARY, "ReceiveNotifySummaryDataLoadedFromServer");
	return SO_PENDING;
}
EXPORT int NGSUser_LoadPublicDataFromServer(intptr_t h)
{
	user_t *u = user_of(h);
	if (!u) return SO_INVALID_OBJECT;
	fetch(&u, 1, KIND_PUBLIC);
	loaded(u, KIND_PUBLIC, "ReceiveNotifyPublicDataLoadedFromServer");
	return SO_PENDING;
}

/* ---------------------------------------------------------------- the local user */

static user_t *local_of(intptr_t h) { user_t *u = user_of(h); return (u && u->local) ? u : NULL; }

/* True when the server's least client version (the line "major.minor.micro" of ngserv_min_version.txt in its folder) is above this client's. */
static int version_refused(void)
{
	char path[4300];
	int least[3] = { 0 }, mine[3] = { 0 };
	server_path(path, sizeof path, "ngserv_min_version.txt");
	char *text = read_file(path, NULL);
	if (!text) return 0;
	sscanf(text, "%d.%d.%d", &least[0], &least[1], &least[2]);
	sscanf(client_version(), "%d.%d.%d", &mine[0], &mine[1], &mine[2]);
	free(text);
	for (int i = 0; i < 3; i++) if (mine[i] != least[i]) return mine[i] < least[i];
	return 0;
}
static int has_data(user_t *u)
{
	for (int i = 0; i < u->ncolls; i++) if (u->colls[i]->count) return 1;
	return 0;
}
static void notify_user(intptr_t h, const char *name, user_t *other, int network)
{
	char args[48];
	snprintf(args, sizeof args, "%ld:%d", (long)HANDLE(other), network);
	notify(h, name, args);
}
/*
 * The login of the network is done: the server knows its id as the local user's, and the user's
 * nick is the alias it signed in with when nothing set one.
 */
static void logged_in(user_t *u, int network_id)
{
	iface_t *f = network(network_id);
	link_t *l = need_link(u, f->token);
	l->authenticated = 1;
	if (!u->nick[0]) setstr(&u->nick, l->alias);
	f->state = SC_COMPLETE;
	S.dirty = 1;
	db_open();
	db_set_link(f->token, l->id, u->avatar);
	if (!db_user(u->avatar)) db_put(u);
	db_close();
	notify_network(HANDLE(u), "ReceiveNotifyUserLogin", SO_SUCCESS, network_id);
}

/**
 * Signs in on a network: the id the network's interface holds, or the one kept from an earlier
 * login, or else a local id made for this network and installation. A client below the server's
 * least version is refused. The server answers from the account the id belongs to: an id it
 * doesn't know becomes the device's account's (a new one on the first login); the device's own
 * account, or any account on a device that has none yet, signs in, the device taking the account's
 * save when it has none, and raises a session conflict when it has one while the account's save
 * was sent later from another device; another account is a user change when the device's id on
 * this network changed, and an avatar conflict when it didn't. The result comes as
 * ReceiveNotifyUserLogin; a change or conflict waits for ResolveConflict or CancelLogin.
 */
EXPORT int NGSLocalUser_Login(intptr_t h, int network_id)
{
	user_t *u = local_of(h);
	iface_t *f = network(network_id);
	if (!u || !f) return SO_FAILED;
	if (version_refused()) {
		notify_network(h, "ReceiveNotifyUserLogin", SO_INCORRECT_APP_VERSION, network_id);
		return SO_PENDING;
	}
	link_t *l = need_link(u, f->token);
	char *kept = dupstr(l->id);
	if (f->player_id[0]) setstr(&l->id, f->player_id);
	if (!l->id[0]) {
		char id[128];
		snprintf(id, sizeof id, "%s:%s", f->token, S.install_id);
		setstr(&l->id, id);
	}
	if (f->alias[0]) setstr(&l->alias, f->alias);
	if (!l->alias[0]) setstr(&l->alias, u->nick[0] ? u->nick : l->id);
	if (!f->player_id[0]) setstr(&f->player_id, l->id);
	if (!f->alias[0]) setstr(&f->alias, l->alias);
	db_open();
	int64_t account = db_link(f->token, l->id);
	jv *rec = db_user(account);
	user_t *other = NULL;
	int conflict = 0;
	if (!account && !u->avatar) {
		u->avatar = new_avatar_id();
		u->client = new_avatar_id();
	}
	else if (account && (account == u->avatar || !u->avatar)) {
		if (!u->avatar) u->client = (int64_t)jnum(jget(rec, "user"), "client");
		u->avatar = account;
		if (!has_data(u)) server_user(u, rec, KIND_PRIVATE);
		conflict = has_data(u) && saved_elsewhere(rec, u);
	}
	if (account && (conflict || account != u->avatar)) other = server_user(user_new(account), rec, KIND_PRIVATE);
	db_close();
	l = need_link(u, f->token);
	if (!other || conflict) logged_in(u, network_id);
	if (conflict) notify_user(h, "ReceiveNotifySessionConflict", other, network_id);
	else if (other) notify_user(h, kept[0] && !streq(kept, l->id) ? "ReceiveNotifyUserChanged" : "ReceiveNotifyAvatarConflict", other, network_id);
	free(kept);
	return SO_PENDING;
}
EXPORT void NGSLocalUser_ShowDebugLoginWindow(intptr_t h) { (void)h; }
EXPORT void NGSLocalUser_Logout(intptr_t h, int network_id)
{
	user_t *u = local_of(h);
	link_t *l = network_link(u, network_id);
	if (!l || !l->authenticated) return;
	l->authenticated = 0;
	network(network_id)->state = SC_IDLE;
	notify_network(h, "ReceiveNotifyLoggedOutOfNetwork", SO_SUCCESS, network_id);
	if (!authenticated(u, -1)) notify(h, "ReceiveNotifyLoggedOutOfAllNetworks", NULL);
}
EXPORT int NGSLocalUser_IsAuthenticated(intptr_t h, int network_id) { return authenticated(local_of(h), network_id); }
/** Signs out of every network; with deleteSavedCredentials the kept network ids are forgotten too. */
EXPORT void NGSLocalUser_ResetCredentials(intptr_t h, int deleteSavedCredentials)
{
	user_t *u = local_of(h);
	for (int i = 0; u && i < u->nlinks; i++) {
		u->links[i].authenticated = 0;
		if (deleteSavedCredentials) { setstr(&u->links[i].id, ""); setstr(&u->links[i].alias, ""); }
	}
	for (int i = 0; i < S.nifaces; i++) S.ifaces[i]->state = SC_IDLE;
	if (u) S.dirty = 1;
}
/** Empties the local user's collections. */
EXPORT void NGSLocalUser_Reset(intptr_t h)
{
	user_t *u = local_of(h);
	for (int i = 0; u && i < u->ncolls; i++) { u->colls[i]->count = 0; changed(u->colls[i]); }
}
EXPORT intptr_t NGSLocalUser_GetMessageQueue(intptr_t h) { user_t *u = local_of(h); return (u && object_of(u->queue, K_QUEUE)) ? u->queue : 0; }
EXPORT void NGSLocalUser_SetMessageQueue(intptr_t h, intptr_t queue) { user_t *u = local_of(h); if (u) u->queue = queue; }
EXPORT void NGSLocalUser_PresenceSetStatus(intptr_t h, const char *status)
{
	user_t *u = local_of(h);
	if (!u) return;
	setstr(&u->presence, status);
	u->presence_time = now_s();
}
EXPORT int NGSLocalUser_RegisterDelegate(intptr_t h, const char *name) { (void)name; return local_of(h) ? DE_NO_ERROR : DE_INVALID_OBJECT; }
EXPORT int NGSLocalUser_UnregisterDelegate(intptr_t h, const char *name) { (void)name; return local_of(h) ? DE_NO_ERROR : DE_INVALID_OBJECT; }

/**
 * Sends the local user's save to the server and reports the upload; when the account's save was
 * sent later from another device, this device's session is no longer valid and nothing is sent.
 */
EXPORT int NGSLocalUser_SendAllToServer(intptr_t h)
{
	user_t *u = local_of(h);
	if (!u) return SO_INVALID_OBJECT;
	if (!authenticated(u, -1)) return SO_NOT_LOGGED_IN;
	db_open();
	int invalid = saved_elsewhere(db_user(u->avatar), u);
	if (!invalid) {
		u->uploaded = (uint64_t)now_ms();
		for (int i = 0; i < u->ncolls; i++) u->colls[i]->uploaded = u->uploaded;
		db_put(u);
	}
	db_close();
	if (invalid) {
		notify(h, "ReceiveNotifySessionInvalid", NULL);
		return SO_PENDING;
	}
	save();
	notify(h, "ReceiveNotifyObjectFinishedSendToServer", NULL);
	return SO_PENDING;
}
EXPORT int NGSLocalUser_LoadPrivateDataFromServer(intptr_t h)
{
	user_t *u = local_of(h);
	if (!u) return SO_INVALID_OBJECT;
	loaded(u, KIND_PRIVATE, "ReceiveNotifyPrivateDataLoadedFromServer");
	notify(h, "ReceiveNotifyObjectFinishedGetFromServer", NULL);
	return SO_PENDING;
}
EXPORT int NGSLocalUser_LoadAllDataFromServer(intptr_t h)
{
	user_t *u = local_of(h);
	if (!u) return SO_INVALID_OBJECT;
	loaded(u, KIND_SUMMARY, "ReceiveNotifySummaryDataLoadedFromServer");
	loaded(u, KIND_PUBLIC, "ReceiveNotifyPublicDataLoadedFromServer");
	return NGSLocalUser_LoadPrivateDataFromServer(h);
}

/**
 * With useLocal the local data stays and becomes the account's save on the server; otherwise the
 * local user takes the other account's ids and save. The device's network ids then name the
 * account it kept, and a login that waited on the conflict is done.
 */
EXPORT int NGSLocalUser_ResolveConflict(intptr_t h, intptr_t other, int useLocal, int network_id)
{
	user_t *u = local_of(h), *o = user_of(other);
	link_t *l = network_link(u, network_id);
	if (!u || !o) return SO_INVALID_OBJECT;
	if (!useLocal && o != u) take_account(u, o);
	else if (useLocal) u->uploaded = (uint64_t)now_ms();
	db_put_account(u, useLocal);
	if (l && !l->authenticated) logged_in(u, network_id);
	return SO_SUCCESS;
}
/*
 * The local user takes the other user's account: its ids, its save as the other user holds it (the
 * server's, for a user the server answered with) and its network ids on the networks where the
 * device has none.
 */
static void take_account(user_t *u, user_t *o)
{
	text_t t = { 0 };
	user_json(&t, o, NULL, -1);
	jv *v = jtext(&t);
	u->ncolls = 0;
	u->avatar = o->avatar;
	u->client = o->client;
	u->uploaded = o->uploaded;
	user_collections_from_json(u, v, KIND_PRIVATE);
	jfree(v);
	for (int i = 0; i < o->nlinks; i++) {
		link_t *l = need_link(u, o->links[i].net);
		if (!l->id[0]) { setstr(&l->id, o->links[i].id); setstr(&l->alias, o->links[i].alias); }
	}
	S.dirty = 1;
}
/** Gives up the login that waits on a conflict: the network is signed out, and the device forgets its id there. */
EXPORT int NGSLocalUser_CancelLogin(intptr_t h, intptr_t other, int network_id)
{
	user_t *u = local_of(h);
	link_t *l = network_link(u, network_id);
	(void)other;
	if (!l) return 0;
	l->authenticated = 0;
	setstr(&l->id, "");
	setstr(&l->alias, "");
	S.dirty = 1;
	network(network_id)->state = SC_IDLE;
	notify_network(h, "ReceiveNotifyLoggedOutOfNetwork", SO_SUCCESS, network_id);
	return 1;
}

/* ---------------------------------------------------------------- friends */

static list_t *list_new(void) { return NEW(list_t, K_LIST); }
static void list_add(list_t *l, user_t *u)
{
	for (int i = 0; i < l->count; i++) if (l->users[i] == u) return;
	PUSH(l->users, l->count, u);
}
/** The friends of the network's interface who play, the users who logged in with their ids, become the local user's friends on that network. */
EXPORT int NGSLocalUser_LoadFriendListFromServer(intptr_t h, int network_id)
{
	user_t *u = local_of(h);
	iface_t *f = network(network_id);
	if (!u || !f) return SO_FAILED;
	if (!authenticated(u, network_id)) return SO_NOT_LOGGED_IN;
	if (!u->all_friends) u->all_friends = list_new();
	db_open();
	for (int i = 0; i < f->nfriends; i++) {
		int64_t avatar = db_link(f->token, f->friend_ids[i]);
		if (!avatar || avatar == u->avatar) continue;
		user_t *friend = remote_user(avatar, KIND_PUBLIC);
		friend->friend_mask |= 1 << network_id;
		list_add(u->all_friends, friend);
	}
	db_close();
	notify_network(h, "ReceiveNotifyFriendListUpdated", SO_SUCCESS, network_id);
	return SO_PENDING;
}
/** The friends on the networks the user is signed in to. */
EXPORT intptr_t NGSLocalUser_getFriendList(intptr_t h)
{
	user_t *u = local_of(h);
	if (!u) return 0;
	if (!u->friends) u->friends = list_new();
	u->friends->count = 0;
	for (int i = 0; u->all_friends && i < u->all_friends->count; i++) {
		user_t *f = u->all_friends->users[i];
		for (int n = 0; n < S.nifaces && n < 31; n++)
			if ((f->friend_mask & (1 << n)) && authenticated(u, n)) { list_add(u->friends, f); break; }
	}
	return HANDLE(u->friends);
}
EXPORT intptr_t NGSLocalUser_getAllFriendsList(intptr_t h)
{
	user_t *u = local_of(h);
	if (!u) return 0;
	if (!u->all_friends) u->all_friends = list_new();
	return HANDLE(u->all_friends);
}
/** True when friends of that network are already known in this run. */
EXPORT int NGSLocalUser_LoadFriendDataFromCache(intptr_t h, int network_id)
{
	user_t *u = local_of(h);
	for (int i = 0; u && u->all_friends && i < u->all_friends->count; i++)
		if (u->all_friends->users[i]->friend_mask & (1 << network_id)) return 1;
	return 0;
}

EXPORT int NGSRemoteUser_IsFromSocialNetwork(intptr_t h, int network_id)
{
	user_t *u = user_of(h);
	return u && network_id >= 0 && network_id < 31 && (u->friend_mask & (1 << network_id));
}
EXPORT int NGSRemoteUser_GetSocialNetworkTypeMask(intptr_t h) { user_t *u = user_of(h); return u ? u->friend_mask : 0; }
EXPORT int NGSRemoteUser_GetIsFriendOfLocalUser(intptr_t h) { user_t *u = user_of(h); return u && u->friend_mask != 0; }
EXPORT void NGSRemoteUser_PresenceGetStatus(intptr_t h, char *buf, int buflen, uint64_t *time)
{
	user_t *u = user_of(h);
	copyout(buf, buflen, u ? u->presence : "");
	if (time) *time = u ? u->presence_time : 0;
}

EXPORT intptr_t NGSRemoteUserList_New(void) { return S.started ? HANDLE(list_new()) : 0; }
EXPORT int NGSRemoteUserList_Size(intptr_t h) { list_t *l = object_of(h, K_LIST); return l ? l->count : 0; }
EXPORT intptr_t NGSRemoteUserList_GetElementAt(intptr_t h, int i)
{
	list_t *l = object_of(h, K_LIST);
	return (l && i >= 0 && i < l->count) ? HANDLE(l->users[i]) : 0;
}
EXPORT intptr_t NGSRemoteUserList_FindByAvatarID(intptr_t h, int64_t avatar)
{
	list_t *l = object_of(h, K_LIST);
	for (int i = 0; l && i < l->count; i++) if (l->users[i]->avatar == avatar) return HANDLE(l->users[i]);
	return 0;
}
EXPORT void NGSRemoteUserList_Add(intptr_t h, intptr_t user)
{
	list_t *l = object_of(h, K_LIST);
	user_t *u = user_of(user);
	if (l && u) list_add(l, u);
}
EXPORT int NGSRemoteUserList_LoadPublicDataFromServer(intptr_t h)
{
	list_t *l = object_of(h, K_LIST);
	if (!l) return SO_INVALID_OBJECT;
	fetch(l->users, l->count, KIND_PUBLIC);
	for (int i = 0; i < l->count; i++) loaded(l->users[i], KIND_PUBLIC, "ReceiveNotifyPublicDataLoadedFromServer");
	l->h.last_read = SO_SUCCESS;
	notify(h, "ReceiveNotifyObjectFinishedGetFromServer", NULL);
	return SO_PENDING;
}

/* ---------------------------------------------------------------- any server object */

EXPORT int NGSServerObject_IsValid(intptr_t h) { return object_of(h, 0) != NULL; }
EXPORT int NGSServerObject_IsBusy(intptr_t h) { (void)h; return 0; }
EXPORT int NGSServerObject_IsBusyReading(intptr_t h) { (void)h; return 0; }
EXPORT int NGSServerObject_IsBusyWriting(intptr_t h) { (void)h; return 0; }
EXPORT int NGSServerObject_GetLastReadStatus(intptr_t h) { hdr_t *o = object_of(h, 0); return o ? o->last_read : SO_INVALID_OBJECT; }
EXPORT int NGSServerObject_RegisterDelegate(intptr_t h, const char *name) { (void)name; return object_of(h, 0) ? DE_NO_ERROR : DE_INVALID_OBJECT; }

/* ---------------------------------------------------------------- messages and gifts */

/* A message from the local user to the user, sent once filled in. */
static msg_t *post(intptr_t to, const char *text, int subtype, uint64_t duration)
{
	user_t *u = user_of(to);
	if (!S.started || !u) return NULL;
	msg_t *m = NEW(msg_t, K_MSG);
	m->sender = S.local ? S.local->avatar : 0;
	m->recipient = u->avatar;
	m->text = dupstr(text);
	m->subtype = subtype;
	m->priority = PRIORITY_TURN_BASED;
	m->layer = LAYER_PLUGIN_ONLY;
	m->sent = now_s();
	m->duration = duration;
	return m;
}
static void add_item(msg_t *m, const char *item, int count)
{
	m->item_counts = grow(m->item_counts, m->nitems, sizeof(int));
	m->item_counts[m->nitems] = count;
	PUSH(m->item_ids, m->nitems, dupstr(item));
}
static void award(msg_t *m)
{
	award_t *a = NEW(award_t, K_AWARD);
	a->msg = m;
	m->award = HANDLE(a);
}
/* Stores the message on the server for its recipient. */
static void send_msg(msg_t *m)
{
	text_t t = { 0 };
	db_open();
	m->id = (int64_t)jget(D.data, "next")->n++;
	tfmt(&t, "{\"id\":%lld", m->id);
	tfmt(&t, ",\"sender\":%lld", m->sender);
	tfmt(&t, ",\"recipient\":%lld", m->recipient);
	tfmt(&t, ",\"subtype\":%lld", m->subtype);
	tfmt(&t, ",\"sent\":%lld", (long long)m->sent);
	tfmt(&t, ",\"duration\":%lld", (long long)m->duration);
	tfmt(&t, ",\"xp\":%lld", m->xp);
	tfmt(&t, ",\"hc\":%lld", m->hc);
	tfmt(&t, ",\"sc\":%lld", m->sc);
	tstr(&t, ",\"text\":");
	tjson(&t, m->text);
	tstr(&t, ",\"items\":[");
	for (int i = 0; i < m->nitems; i++) {
		tstr(&t, i ? ",{\"id\":" : "{\"id\":");
		tjson(&t, m->item_ids[i]);
		tfmt(&t, ",\"count\":%lld}", m->item_counts[i]);
	}
	tstr(&t, "]}");
	jpush(D.messages, jtext(&t));
	D.changed = 1;
	db_close();
}
/* A message of the server's, as the recipient's queue holds it. */
static msg_t *msg_from_json(jv *v)
{
	jv *items = jget(v, "items");
	msg_t *m = NEW(msg_t, K_MSG);
	m->id = (int64_t)jnum(v, "id");
	m->sender = (int64_t)jnum(v, "sender");
	m->recipient = (int64_t)jnum(v, "recipient");
	m->subtype = (int)jnum(v, "subtype");
	m->sent = jnum(v, "sent");
	m->duration = jnum(v, "duration");
	m->xp = (int64_t)jnum(v, "xp");
	m->hc = (int64_t)jnum(v, "hc");
	m->sc = (int64_t)jnum(v, "sc");
	m->text = dupstr(jstr(v, "text"));
	m->priority = PRIORITY_TURN_BASED;
	m->layer = LAYER_PLUGIN_ONLY;
	for (int i = 0; items && i < items->count; i++) add_item(m, jstr(items->items[i], "id"), (int)jnum(items->items[i], "count"));
	if (m->subtype == MSG_AWARD) award(m);
	return m;
}
EXPORT void NGSUser_SendMessage(intptr_t h, const char *text, uint64_t duration, int subtype, intptr_t details)
{
	(void)details;
	msg_t *m = post(h, text, subtype, duration);
	if (m) send_msg(m);
}
EXPORT void NGSUser_SendGift(intptr_t h, const char *description, const char *item, int quantity, int64_t soft, int64_t hard,
	int64_t xp, uint64_t duration, int receipt, intptr_t details)
{
	(void)receipt; (void)details;
	msg_t *m = post(h, description, MSG_AWARD, duration);
	if (!m) return;
	m->sc = soft;
	m->hc = hard;
	m->xp = xp;
	if (item && item[0] && quantity > 0) add_item(m, item, quantity);
	send_msg(m);
}

static msg_t *msg_of(intptr_t h) { return object_of(h, K_MSG); }
EXPORT intptr_t WELBELIXMessage_GetSender(intptr_t h)
{
	msg_t *m = msg_of(h);
	if (!m) return 0;
	db_open();
	user_t *u = remote_user(m->sender, KIND_SUMMARY);
	db_close();
	return HANDLE(u);
}
/** 0 while the message is current at inputTime (UTC seconds), 1 once it has expired. */
EXPORT int WELBELIXMessage_CheckTime(intptr_t h, int64_t time)
{
	msg_t *m = msg_of(h);
	return (m && m->duration && (uint64_t)time > m->sent + m->duration) ? 1 : 0;
}
EXPORT int WELBELIXMessage_Apply(intptr_t h)
{
	msg_t *m = msg_of(h);
	if (!m || m->applied) return 0;
	m->applied = 1;
	return 1;
}
/* An acknowledged message leaves the server with its acknowledgement: it is received once, however soon the game quits. */
static void ack(msg_t *m)
{
	if (m->acked) return;
	m->acked = 1;
	db_open();
	for (int i = 0; i < D.messages->count; i++)
		if ((int64_t)jnum(D.messages->items[i], "id") == m->id) { jremove(D.messages, i); D.changed = 1; break; }
	db_close();
}
EXPORT int WELBELIXMessage_IsAcked(intptr_t h) { msg_t *m = msg_of(h); return m ? m->acked : 0; }
EXPORT void WELBELIXMessage_Ack(intptr_t h) { msg_t *m = msg_of(h); if (m) ack(m); }
EXPORT int64_t WELBELIXMessage_GetId(intptr_t h) { msg_t *m = msg_of(h); return m ? m->id : 0; }
EXPORT char *WELBELIXMessage_GetMsgAsString(intptr_t h) { msg_t *m = msg_of(h); return dupstr(m ? m->text : ""); }
EXPORT char *WELBELIXMessage_GetMessageText(intptr_t h) { msg_t *m = msg_of(h); return dupstr(m ? m->text : ""); }
EXPORT int WELBELIXMessage_GetPriority(intptr_t h) { msg_t *m = msg_of(h); return m ? m->priority : 0; }
EXPORT int WELBELIXMessage_GetTargetLayer(intptr_t h) { msg_t *m = msg_of(h); return m ? m->layer : 0; }
EXPORT int WELBELIXMessage_GetMessageSubType(intptr_t h) { msg_t *m = msg_of(h); return m ? m->subtype : 1; }
EXPORT intptr_t WELBELIXMessageAward_GetAwardReference(intptr_t h) { msg_t *m = msg_of(h); return m ? m->award : 0; }

static msg_t *award_msg(intptr_t h) { award_t *a = object_of(h, K_AWARD); return a ? a->msg : NULL; }
EXPORT int64_t WELBELIXAward_GetExperience(intptr_t h) { msg_t *m = award_msg(h); return m ? m->xp : 0; }
EXPORT int64_t WELBELIXAward_GetHardCurrency(intptr_t h) { msg_t *m = award_msg(h); return m ? m->hc : 0; }
EXPORT int64_t WELBELIXAward_GetSoftCurrency(intptr_t h) { msg_t *m = award_msg(h); return m ? m->sc : 0; }
EXPORT int WELBELIXAward_GetNumItemTypes(intptr_t h) { msg_t *m = award_msg(h); return m ? m->nitems : 0; }
EXPORT char *WELBELIXAward_GetItems(intptr_t h, int index, int *count)
{
	msg_t *m = award_msg(h);
	if (!m || index < 0 || index >= m->nitems) { if (count) *count = 0; return dupstr(""); }
	if (count) *count = m->item_counts[index];
	return dupstr(m->item_ids[index]);
}

EXPORT intptr_t NGS_CreateMessageQueue(const char *channelType, int64_t channelId, const char *recipientType, int64_t recipient)
{
	if (!S.started) return 0;
	queue_t *q = NEW(queue_t, K_QUEUE);
	q->channel_type = dupstr(channelType);
	q->channel_id = channelId;
	q->recipient_type = dupstr(recipientType);
	q->recipient = recipient;
	q->poll_now = 1;
	PUSH(S.queues, S.nqueues, q);
	return HANDLE(q);
}
static queue_t *queue_of(intptr_t h) { return object_of(h, K_QUEUE); }
EXPORT void WELBELIXMessageQ_Reset(intptr_t h, const char *channelType, int64_t channelId, const char *recipientType, int64_t recipient)
{
	queue_t *q = queue_of(h);
	if (!q) return;
	setstr(&q->channel_type, channelType);
	setstr(&q->recipient_type, recipientType);
	q->channel_id = channelId;
	q->recipient = recipient;
	q->count = 0;
	q->poll_now = 1;
}
EXPORT int WELBELIXMessageQ_GetNumMessagesToProcess(intptr_t h)
{
	queue_t *q = queue_of(h);
	int n = 0;
	for (int i = 0; q && i < q->count; i++) n += !q->msgs[i]->acked;
	return n;
}
EXPORT int WELBELIXMessageQ_GetNumMessagesToAck(intptr_t h)
{
	queue_t *q = queue_of(h);
	int n = 0;
	for (int i = 0; q && i < q->count; i++) n += q->msgs[i]->acked;
	return n;
}
EXPORT int WELBELIXMessageQ_MarkMessageForAck(intptr_t h, int64_t id)
{
	queue_t *q = queue_of(h);
	for (int i = 0; q && i < q->count; i++)
		if (q->msgs[i]->id == id) { ack(q->msgs[i]); return 1; }
	return 0;
}
EXPORT int64_t WELBELIXMessageQ_GetRecipientId(intptr_t h) { queue_t *q = queue_of(h); return q ? q->recipient : 0; }
/**
 * A delegate registered on a queue hears of the messages the queue holds and has not processed, as
 * a server-backed queue reports what it holds: those that waited for the player before the game
 * registered it (its first poll came at the login) are not missed. Later ones come with the polls.
 */
EXPORT int WELBELIXMessageQ_RegisterDelegate(intptr_t h, const char *name)
{
	queue_t *q = queue_of(h);
	(void)name;
	if (!q) return DE_INVALID_OBJECT;
	if (WELBELIXMessageQ_GetNumMessagesToProcess(h)) notify_code(h, "ReceiveNotifyMessagesReceived", q->count);
	return DE_NO_ERROR;
}
EXPORT intptr_t WELBELIXMessageQ_GetMessageByIndex(intptr_t h, int i)
{
	queue_t *q = queue_of(h);
	return (q && i >= 0 && i < q->count) ? HANDLE(q->msgs[i]) : 0;
}
EXPORT intptr_t WELBELIXMessageQ_GetMessageById(intptr_t h, int64_t id)
{
	queue_t *q = queue_of(h);
	for (int i = 0; q && i < q->count; i++) if (q->msgs[i]->id == id) return HANDLE(q->msgs[i]);
	return 0;
}

/*
 * One poll of a queue: the server drops the expired messages, the acknowledged ones (which left the
 * server with their acknowledgement) leave the queue, and the recipient's new messages come in;
 * each is reported to the queue's delegates.
 */
static void poll_queue(queue_t *q)
{
	int acked = 0, received = 0;
	uint64_t now = now_s();
	db_open();
	for (int i = 0; i < D.messages->count; i++) {
		jv *m = D.messages->items[i];
		if (jnum(m, "duration") && now > jnum(m, "sent") + jnum(m, "duration")) { jremove(D.messages, i--); D.changed = 1; }
	}
	for (int i = 0; i < q->count; ) {
		if (q->msgs[i]->acked) { q->msgs[i] = q->msgs[--q->count]; acked++; }
		else i++;
	}
	for (int i = 0; i < D.messages->count; i++) {
		jv *m = D.messages->items[i];
		int present = (int64_t)jnum(m, "recipient") != q->recipient;
		for (int k = 0; k < q->count && !present; k++) present = q->msgs[k]->id == (int64_t)jnum(m, "id");
		if (!present) { PUSH(q->msgs, q->count, msg_from_json(m)); received++; }
	}
	db_close();
	if (acked) notify_code(q->h.handle, "ReceiveNotifyOutgoingMessagesSent", acked);
	if (received) notify_code(q->h.handle, "ReceiveNotifyMessagesReceived", q->count);
}

/** Runs once a frame: polls the message queues every poll period and keeps the data file up to date. */
EXPORT void NGS_Update(float deltaTime)
{
	if (!S.started) return;
	S.poll_elapsed_ms += deltaTime * 1000.0;
	int due = S.poll_elapsed_ms >= S.poll_ms;
	if (due) S.poll_elapsed_ms = 0;
	for (int i = 0; i < S.nqueues; i++) {
		queue_t *q = S.queues[i];
		if (!object_of(q->h.handle, K_QUEUE)) continue;
		if (due || q->poll_now) { q->poll_now = 0; poll_queue(q); }
	}
	if (S.dirty) save();
}

EXPORT intptr_t WELBELIXPushNotificationDetails_New(const char *alert, const char *button)
{
	pushdetails_t *d = make(sizeof(pushdetails_t), K_PUSHDETAILS, 0);
	d->alert = dupstr(alert);
	d->button = dupstr(button);
	return HANDLE(d);
}
EXPORT void WELBELIXPushNotificationDetails_Delete(intptr_t h) { release(h, K_PUSHDETAILS); }
EXPORT void WELBELIXPushNotificationDetails_SetButtonText(intptr_t h, const char *text) { pushdetails_t *d = object_of(h, K_PUSHDETAILS); if (d) setstr(&d->button, text); }
EXPORT void WELBELIXPushNotificationDetails_SetAlertMessage(intptr_t h, const char *text) { pushdetails_t *d = object_of(h, K_PUSHDETAILS); if (d) setstr(&d->alert, text); }

EXPORT int PushNotification_Register(const char *key, const char *authentication) { (void)key; (void)authentication; return 1; }
EXPORT int PushNotification_IsEnabled(void) { return !push_disabled; }
EXPORT char *PushNotification_GetPayLoad(void) { return dupstr(""); }
EXPORT void PushNotification_ToggleEnable(int enable) { push_disabled = !enable; }

/** A notifier that sends its message to a GameObject's method through UnitySendMessage when it fires. */
EXPORT intptr_t WELBELIXNotifyForUnity_New(void)
{
	notify_t *n = make(sizeof(notify_t), K_NOTIFY, 0);
	n->object = dupstr(""); n->method = dupstr(""); n->message = dupstr("");
	return HANDLE(n);
}
EXPORT void WELBELIXNotifyForUnity_SetCallBackHandler(intptr_t h, const char *object, const char *method, const char *message)
{
	notify_t *n = object_of(h, K_NOTIFY);
	if (!n) return;
	setstr(&n->object, object); setstr(&n->method, method); setstr(&n->message, message);
}

/* ---------------------------------------------------------------- content */

/* An owner's file on the server: content/<avatar>/<the name's bytes in hex> in the server's folder. */
static void content_path(char *path, size_t size, int64_t owner, const char *name)
{
	size_t n = (size_t)snprintf(path, size, "%s/content/%lld", S.server, (long long)owner);
	if (owner) make_folder(path);
	n += (size_t)snprintf(path + n, size - n, "/");
	for (const unsigned char *p = (const unsigned char *)(name ? name : ""); *p && n + 3 < size; p++) n += (size_t)snprintf(path + n, size - n, "%02x", *p);
}
/* The response is the owner's file, or nothing. */
static void respond(int64_t owner, const char *name)
{
	char path[4400];
	content_path(path, sizeof path, owner, name);
	free(S.response);
	S.response_size = 0;
	S.response = (owner && name && name[0]) ? (unsigned char *)read_file(path, &S.response_size) : NULL;
	setstr(&S.current_file, name);
}
static int64_t own_id(void) { return S.local ? S.local->avatar : 0; }
EXPORT void WELBELIXContentManager_UploadContent(const char *name, const unsigned char *data, int size)
{
	char path[4400];
	if (!S.started || S.content_locked || !name || !name[0] || size < 0 || !own_id()) return;
	content_path(path, sizeof path, own_id(), name);
	write_file(path, data, (size_t)size);
	respond(0, name);
}
EXPORT void WELBELIXContentManager_GetContentSelf(const char *name) { respond(own_id(), name); }
/** friendId is the friend's place in the local user's friend list. */
EXPORT void WELBELIXContentManager_GetContentFriend(int friendId, const char *name)
{
	list_t *friends = S.local ? S.local->all_friends : NULL;
	respond((friends && friendId >= 0 && friendId < friends->count) ? friends->users[friendId]->avatar : 0, name);
}
EXPORT int WELBELIXContentManager_GetResponseLength(void) { return S.response_size; }
EXPORT void WELBELIXContentManager_GetResponseData(unsigned char *data) { if (data && S.response_size) memcpy(data, S.response, (size_t)S.response_size); }
EXPORT void WELBELIXContentManager_DeleteContent(const char *name)
{
	char path[4400];
	if (!S.content_locked && own_id() && name && name[0]) {
		content_path(path, sizeof path, own_id(), name);
		unlink(path);
	}
	respond(0, name);
}
EXPORT int WELBELIXContentManager_getContentManagerStatus(void) { return S.content_locked ? CMS_LOCK : CMS_IDLE; }
EXPORT void WELBELIXContentManager_Lock(void) { S.content_locked = 1; }
EXPORT void WELBELIXContentManager_Unlock(void) { S.content_locked = 0; }
EXPORT char *WELBELIXContentManager_GetCurrentFileName(void) { return dupstr(S.current_file); }

/* ---------------------------------------------------------------- attributes as objects */

static attr_t *attr_of(intptr_t h) { return object_of(h, K_ATTR); }
EXPORT intptr_t NGSAttribute_NewString(const char *name, const char *value) { attr_t *a = attr_new(name); attr_set_string(a, 0, value); return HANDLE(a); }
EXPORT intptr_t NGSAttribute_NewInteger(const char *name, int64_t value) { attr_t *a = attr_new(name); a->type = 'i'; a->i = value; return HANDLE(a); }
EXPORT intptr_t NGSAttribute_NewUInteger(const char *name, uint64_t value) { attr_t *a = attr_new(name); a->type = 'u'; a->u = value; return HANDLE(a); }
EXPORT char *NGSAttribute_GetName(intptr_t h) { attr_t *a = attr_of(h); return dupstr(a ? a->name : ""); }
EXPORT char *NGSAttribute_GetString(intptr_t h, uint32_t index) { attr_t *a = attr_of(h); return a ? attr_string(a, index) : dupstr(""); }
EXPORT int64_t NGSAttribute_GetInteger(intptr_t h) { attr_t *a = attr_of(h); return a ? attr_int(a) : 0; }
EXPORT uint64_t NGSAttribute_GetUInteger(intptr_t h) { attr_t *a = attr_of(h); return a ? (a->type == 'u' ? a->u : (uint64_t)attr_int(a)) : 0; }
EXPORT uint32_t NGSAttribute_GetArraySize(intptr_t h) { attr_t *a = attr_of(h); return a ? (a->type == 's' ? a->nstrs : 1) : 0; }
/* Attributes change in place, so a change marks the local user's data for saving. */
static int updated(attr_t *a) { S.dirty = S.started; return a ? AT_NONE : AT_VALUE_INVALID; }
EXPORT int NGSAttribute_UpdateString(intptr_t h, const char *value, uint32_t index) { attr_t *a = attr_of(h); if (a) attr_set_string(a, index, value); return updated(a); }
EXPORT int NGSAttribute_UpdateInteger(intptr_t h, int64_t value) { attr_t *a = attr_of(h); if (a) { a->type = 'i'; a->i = value; } return updated(a); }
EXPORT int NGSAttribute_UpdateUInteger(intptr_t h, uint64_t value) { attr_t *a = attr_of(h); if (a) { a->type = 'u'; a->u = value; } return updated(a); }
EXPORT intptr_t NGSAttribute_GetMetaByName(intptr_t h, const char *name) { attr_t *a = attr_of(h); return a ? HANDLE(find_attr(a->meta, a->nmeta, name)) : 0; }
EXPORT uint32_t NGSAttribute_GetMetaCount(intptr_t h) { attr_t *a = attr_of(h); return a ? a->nmeta : 0; }
EXPORT int NGSAttribute_GetMetaByIndex(intptr_t h, uint32_t index, intptr_t *out)
{
	attr_t *a = attr_of(h);
	if (!a || index >= a->nmeta) return AT_NOT_FOUND;
	if (out) *out = HANDLE(a->meta[index]);
	return AT_NONE;
}
EXPORT int NGSAttribute_InsertMeta(intptr_t h, intptr_t meta)
{
	attr_t *a = attr_of(h), *m = attr_of(meta);
	if (!a || !m || a == m) return AT_VALUE_INVALID;
	put_attr(&a->meta, &a->nmeta, m);
	return updated(a);
}

static coll_t *coll_of(intptr_t h) { return object_of(h, K_COLL); }
EXPORT uint64_t NGSCollection_GetCollectionFreshnessTimestamp(intptr_t h) { coll_t *c = coll_of(h); return c ? c->freshness : 0; }
EXPORT uint64_t NGSCollection_GetLastUploadedTimestamp(intptr_t h) { coll_t *c = coll_of(h); return c ? c->uploaded : 0; }
EXPORT char *NGSCollection_GetCollectionName(intptr_t h) { coll_t *c = coll_of(h); return dupstr(c ? c->name : ""); }
EXPORT uint32_t NGSCollection_GetAttributeCount(intptr_t h) { coll_t *c = coll_of(h); return c ? c->count : 0; }
EXPORT int NGSCollection_InsertAttribute(intptr_t h, intptr_t attribute)
{
	coll_t *c = coll_of(h);
	attr_t *a = attr_of(attribute);
	if (!c) return AT_COLLECTION_NOT_FOUND;
	if (!a) return AT_VALUE_INVALID;
	put_attr(&c->attrs, &c->count, a);
	changed(c);
	return AT_NONE;
}
EXPORT int NGSCollection_GetAttributeByName(intptr_t h, const char *name, intptr_t *out)
{
	coll_t *c = coll_of(h);
	attr_t *a = c ? find_attr(c->attrs, c->count, name) : NULL;
	if (out) *out = HANDLE(a);
	return !c ? AT_COLLECTION_NOT_FOUND : a ? AT_NONE : AT_NOT_FOUND;
}
EXPORT int NGSCollection_GetAttributeByIndex(intptr_t h, uint32_t index, intptr_t *out)
{
	coll_t *c = coll_of(h);
	if (!c) return AT_COLLECTION_NOT_FOUND;
	if (index >= c->count) return AT_NOT_FOUND;
	if (out) *out = HANDLE(c->attrs[index]);
	return AT_NONE;
}

/* ---------------------------------------------------------------- tournaments */

/*
 * The server's tournaments are read from ngserv_tournaments.txt in the server's folder, one a line:
 * name|qualification parameter|least value|greatest value|join start|join end|play start|play end|rounds|least participants|most participants|prizes
 * with the times in milliseconds since 1970 (UTC). A player whose qualification parameter lies in
 * the range may join while the join window is open. The prizes, which may be left out, are the
 * awards for the first place, the second and so on, separated by commas, each
 * "soft currency:hard currency:experience" with ":item id:count" after it for an item.
 */
static void read_prizes(tour_t *t, char *prizes)
{
	char *next;
	t->nprizes = 0;
	for (char *place = strtok_r(prizes, ",\r\n", &next); place; place = strtok_r(NULL, ",\r\n", &next)) {
		msg_t *m = NEW(msg_t, K_MSG);
		long long sc = 0, hc = 0, xp = 0;
		char item[256] = "";
		int count = 0;
		sscanf(place, "%lld:%lld:%lld:%255[^:]:%d", &sc, &hc, &xp, item, &count);
		m->text = dupstr("");
		m->sc = sc;
		m->hc = hc;
		m->xp = xp;
		if (item[0] && count > 0) add_item(m, item, count);
		award(m);
		PUSH(t->prizes, t->nprizes, m->award);
	}
}
static void read_tournaments(void)
{
	char path[4300], line[2048];
	server_path(path, sizeof path, "ngserv_tournaments.txt");
	FILE *f = fopen(path, "r");
	if (!f) return;
	while (fgets(line, sizeof line, f)) {
		char name[512], param[512], prizes[1024] = "";
		long long min, max, js, je, ps, pe;
		int rounds, least, most;
		if (line[0] == '#') continue;
		if (sscanf(line, "%511[^|]|%511[^|]|%lld|%lld|%lld|%lld|%lld|%lld|%d|%d|%d|%1023[^\n]", name, param, &min, &max, &js, &je, &ps, &pe, &rounds, &least, &most, prizes) < 11) continue;
		tour_t *t = NULL;
		for (int i = 0; i < S.ntours && !t; i++) if (streq(S.tours[i]->name, name)) t = S.tours[i];
		if (!t) {
			t = NEW(tour_t, K_TOUR);
			t->name = dupstr(name);
			t->param = dupstr("");
			PUSH(S.tours, S.ntours, t);
		}
		setstr(&t->param, param);
		t->min = min; t->max = max; t->join_start = js; t->join_end = je; t->play_start = ps; t->play_end = pe;
		t->min_participants = least; t->max_participants = most;
		read_prizes(t, prizes);
		while (t->nrounds < rounds && rounds <= 64) {
			round_t *r = NEW(round_t, K_ROUND);
			r->tour = t;
			r->number = t->nrounds + 1;
			PUSH(t->rounds, t->nrounds, r);
		}
	}
	fclose(f);
}
static int in_round(jv *entry, round_t *r) { return streq(jstr(entry, "tournament"), r->tour->name) && (int)jnum(entry, "round") == r->number; }
/* The local user's entry in the round, for the server's data that is open. */
static jv *my_entry(round_t *r)
{
	for (int i = 0; S.local && i < D.entries->count; i++)
		if (in_round(D.entries->items[i], r) && (int64_t)jnum(D.entries->items[i], "avatar") == S.local->avatar) return D.entries->items[i];
	return NULL;
}
/*
 * The round's entries in the server's data that is open: once the local user has one, its bracket
 * holds every player who joined the round, with their scores.
 */
static bracket_t *refresh_round(round_t *r)
{
	int64_t me = S.local ? S.local->avatar : 0;
	if (my_entry(r) && !r->mine) {
		r->mine = NEW(bracket_t, K_BRACKET);
		r->mine->round = r;
	}
	bracket_t *b = r->mine;
	if (b) b->count = 0;
	for (int i = 0; b && i < D.entries->count; i++) {
		jv *e = D.entries->items[i];
		if (!in_round(e, r)) continue;
		int64_t avatar = (int64_t)jnum(e, "avatar");
		b->scores = grow(b->scores, b->count, sizeof(int64_t));
		b->scores[b->count] = (int64_t)jnum(e, "score");
		PUSH(b->users, b->count, avatar == me ? S.local : remote_user(avatar, KIND_SUMMARY));
	}
	return r->mine;
}
static int joined(tour_t *t)
{
	int any = 0;
	for (int i = 0; i < t->nrounds; i++) any |= refresh_round(t->rounds[i]) != NULL;
	return any;
}
static tmgr_t *tmgr_of(intptr_t h) { return object_of(h, K_TMGR); }

EXPORT intptr_t NGSTournamentManager_Create(intptr_t user)
{
	user_t *u = user_of(user);
	if (!S.started || !u) return 0;
	tmgr_t *m = NEW(tmgr_t, K_TMGR);
	m->user = u;
	return HANDLE(m);
}
EXPORT void NGSTournamentManager_SetQualificationParameter(intptr_t h, const char *name, const char *value)
{
	tmgr_t *m = tmgr_of(h);
	if (!m) return;
	for (int i = 0; i < m->nparams; i++) if (streq(m->names[i], name)) { setstr(&m->values[i], value); return; }
	PUSH(m->names, m->nparams, dupstr(name));
	m->nparams--;
	PUSH(m->values, m->nparams, dupstr(value));
}
/** Called from the wrapper's finalizer thread: the manager is freed with the rest of the run. */
EXPORT void NGSTournamentManager_Destroy(intptr_t h) { (void)h; }
/**
 * Sorts the tournaments into completed (play has ended), current (joined) and available (the
 * qualification parameter is in range and the join window is open), then reports the read.
 */
EXPORT int NGSTournamentManager_UpdateTournamentListFromServer(intptr_t h)
{
	tmgr_t *m = tmgr_of(h);
	int64_t now = now_ms();
	if (!m) return SO_INVALID_OBJECT;
	read_tournaments();
	db_open();
	for (int i = 0; i < 3; i++) m->counts[i] = 0;
	for (int i = 0; i < S.ntours; i++) {
		tour_t *t = S.tours[i];
		int list = -1;
		if (now > t->play_end) list = 2;
		else if (joined(t)) list = 1;
		else if (now >= t->join_start && now <= t->join_end) {
			for (int k = 0; k < m->nparams; k++)
				if (streq(m->names[k], t->param)) {
					long long v = strtoll(m->values[k], NULL, 10);
					if (v >= t->min && v <= t->max) list = 0;
				}
		}
		if (list >= 0) PUSH(m->lists[list], m->counts[list], t);
	}
	db_close();
	m->h.last_read = SO_SUCCESS;
	notify(h, "ReceiveNotifyObjectFinishedGetFromServer", NULL);
	return SO_PENDING;
}
static intptr_t tour_at(intptr_t h, int list, int index)
{
	tmgr_t *m = tmgr_of(h);
	return (m && index >= 0 && index < m->counts[list]) ? HANDLE(m->lists[list][index]) : 0;
}
EXPORT int NGSTournamentManager_GetNumAvailableTournaments(intptr_t h) { tmgr_t *m = tmgr_of(h); return m ? m->counts[0] : 0; }
EXPORT int NGSTournamentManager_GetNumCurrentTournaments(intptr_t h) { tmgr_t *m = tmgr_of(h); return m ? m->counts[1] : 0; }
EXPORT int NGSTournamentManager_GetNumCompletedTournaments(intptr_t h) { tmgr_t *m = tmgr_of(h); return m ? m->counts[2] : 0; }
EXPORT intptr_t NGSTournamentManager_GetAvailableTournament(intptr_t h, int i) { return tour_at(h, 0, i); }
EXPORT intptr_t NGSTournamentManager_GetCurrentTournament(intptr_t h, int i) { return tour_at(h, 1, i); }
EXPORT intptr_t NGSTournamentManager_GetCompletedTournament(intptr_t h, int i) { return tour_at(h, 2, i); }

static tour_t *tour_of(intptr_t h) { return object_of(h, K_TOUR); }
EXPORT char *NGSTournament_GetName(intptr_t h) { tour_t *t = tour_of(h); return dupstr(t ? t->name : ""); }
EXPORT int NGSTournament_GetNumRounds(intptr_t h) { tour_t *t = tour_of(h); return t ? t->nrounds : 0; }
EXPORT intptr_t NGSTournament_GetRound(intptr_t h, int i) { tour_t *t = tour_of(h); return (t && i >= 0 && i < t->nrounds) ? HANDLE(t->rounds[i]) : 0; }
EXPORT int64_t NGSTournament_GetJoinStartDateMS(intptr_t h) { tour_t *t = tour_of(h); return t ? t->join_start : 0; }
EXPORT int64_t NGSTournament_GetJoinEndDateMS(intptr_t h) { tour_t *t = tour_of(h); return t ? t->join_end : 0; }
EXPORT int64_t NGSTournament_GetPlayStartDateMS(intptr_t h) { tour_t *t = tour_of(h); return t ? t->play_start : 0; }
EXPORT int64_t NGSTournament_GetPlayEndDateMS(intptr_t h) { tour_t *t = tour_of(h); return t ? t->play_end : 0; }
/* Tournaments, rounds and brackets carry no attributes of their own on this server. */
static int no_attribute(void *object) { return object ? AT_NOT_FOUND : AT_VALUE_INVALID; }
EXPORT int NGSTournament_GetStringAttributeValue(intptr_t h, const char *n, char **out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(tour_of(h)); }
EXPORT int NGSTournament_GetIntegerAttributeValue(intptr_t h, const char *n, int64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(tour_of(h)); }
EXPORT int NGSTournament_GetUIntegerAttributeValue(intptr_t h, const char *n, uint64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(tour_of(h)); }

static round_t *round_of(intptr_t h) { return object_of(h, K_ROUND); }
EXPORT int NGSTournamentRound_GetRoundNumber(intptr_t h) { round_t *r = round_of(h); return r ? r->number : 0; }
EXPORT intptr_t NGSTournamentRound_GetParentTournament(intptr_t h) { round_t *r = round_of(h); return r ? HANDLE(r->tour) : 0; }
EXPORT int NGSTournamentRound_GetStringAttributeValue(intptr_t h, const char *n, char **out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(round_of(h)); }
EXPORT int NGSTournamentRound_GetIntegerAttributeValue(intptr_t h, const char *n, int64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(round_of(h)); }
EXPORT int NGSTournamentRound_GetUIntegerAttributeValue(intptr_t h, const char *n, uint64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(round_of(h)); }
/** The local user enters the round's bracket while the join window is open. */
EXPORT int NGSTournamentRound_Join(intptr_t h)
{
	round_t *r = round_of(h);
	int64_t now = now_ms();
	if (!r || !S.local) return SO_INVALID_OBJECT;
	if (now < r->tour->join_start || now > r->tour->join_end) return SO_NOT_AVAILABLE;
	db_open();
	if (!my_entry(r)) {
		text_t t = { 0 };
		tstr(&t, "{\"tournament\":");
		tjson(&t, r->tour->name);
		tfmt(&t, ",\"round\":%lld", r->number);
		tfmt(&t, ",\"avatar\":%lld,\"score\":0}", S.local->avatar);
		jpush(D.entries, jtext(&t));
		D.changed = 1;
	}
	refresh_round(r);
	db_close();
	notify(h, "ReceiveNotifyObjectFinishedSendToServer", NULL);
	return SO_PENDING;
}
EXPORT int NGSTournamentRound_RefreshStatusFromServer(intptr_t h)
{
	round_t *r = round_of(h);
	if (!r) return SO_INVALID_OBJECT;
	db_open();
	refresh_round(r);
	db_close();
	r->h.last_read = SO_SUCCESS;
	notify(h, "ReceiveNotifyObjectFinishedGetFromServer", NULL);
	return SO_PENDING;
}
/** The award for a place, the first being 1, from the tournament's prizes. */
EXPORT intptr_t NGSTournamentRound_GetPrizeReferenceForPlace(intptr_t h, int place)
{
	round_t *r = round_of(h);
	return (r && place >= 1 && place <= r->tour->nprizes) ? r->tour->prizes[place - 1] : 0;
}
EXPORT intptr_t NGSTournamentRound_GetMyBracket(intptr_t h)
{
	round_t *r = round_of(h);
	if (!r) return 0;
	db_open();
	bracket_t *b = refresh_round(r);
	db_close();
	return HANDLE(b);
}
EXPORT int64_t NGSTournamentRound_GetJoinStartDateMS(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->join_start : 0; }
EXPORT int64_t NGSTournamentRound_GetJoinEndDateMS(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->join_end : 0; }
EXPORT int64_t NGSTournamentRound_GetPlayStartDateMS(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->play_start : 0; }
EXPORT int64_t NGSTournamentRound_GetPlayEndDateMS(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->play_end : 0; }
EXPORT int NGSTournamentRound_GetMinNumParticipants(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->min_participants : 0; }
EXPORT int NGSTournamentRound_GetMaxNumParticipants(intptr_t h) { round_t *r = round_of(h); return r ? r->tour->max_participants : 0; }
EXPORT int NGSTournamentRound_IsParticipating(intptr_t h) { round_t *r = round_of(h); return r && r->mine; }
EXPORT int NGSTournamentRound_IsExpired(intptr_t h) { round_t *r = round_of(h); return r && now_ms() > r->tour->play_end; }

static bracket_t *bracket_of(intptr_t h) { return object_of(h, K_BRACKET); }
/* Rank 1 is the highest score. */
static int rank_of(bracket_t *b, int i)
{
	int rank = 1;
	for (int k = 0; k < b->count; k++) if (b->scores[k] > b->scores[i] || (b->scores[k] == b->scores[i] && k < i)) rank++;
	return rank;
}
static int at_rank(bracket_t *b, int rank)
{
	for (int i = 0; b && i < b->count; i++) if (rank_of(b, i) == rank) return i;
	return -1;
}
static int participant(bracket_t *b, intptr_t user)
{
	for (int i = 0; b && i < b->count; i++) if (HANDLE(b->users[i]) == user) return i;
	return -1;
}
EXPORT char *NGSTournamentBracket_GetIdentifier(intptr_t h)
{
	bracket_t *b = bracket_of(h);
	char id[600];
	snprintf(id, sizeof id, "%s/%d", b ? b->round->tour->name : "", b ? b->round->number : 0);
	return dupstr(id);
}
EXPORT intptr_t NGSTournamentBracket_GetParentRound(intptr_t h) { bracket_t *b = bracket_of(h); return b ? HANDLE(b->round) : 0; }
EXPORT int NGSTournamentBracket_GetStringAttributeValue(intptr_t h, const char *n, char **out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(bracket_of(h)); }
EXPORT int NGSTournamentBracket_GetIntegerAttributeValue(intptr_t h, const char *n, int64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(bracket_of(h)); }
EXPORT int NGSTournamentBracket_GetUIntegerAttributeValue(intptr_t h, const char *n, uint64_t *out, const char *c) { (void)n; (void)out; (void)c; return no_attribute(bracket_of(h)); }
EXPORT int NGSTournamentBracket_GetMinNumParticipants(intptr_t h) { bracket_t *b = bracket_of(h); return b ? b->round->tour->min_participants : 0; }
EXPORT int NGSTournamentBracket_GetMaxNumParticipants(intptr_t h) { bracket_t *b = bracket_of(h); return b ? b->round->tour->max_participants : 0; }
EXPORT int NGSTournamentBracket_GetNumParticipants(intptr_t h) { bracket_t *b = bracket_of(h); return b ? b->count : 0; }
EXPORT intptr_t NGSTournamentBracket_GetParticipantByRank(intptr_t h, int rank) { bracket_t *b = bracket_of(h); int i = at_rank(b, rank); return i >= 0 ? HANDLE(b->users[i]) : 0; }
EXPORT int NGSTournamentBracket_GetScoreByRank(intptr_t h, int rank, int64_t *score)
{
	bracket_t *b = bracket_of(h);
	int i = at_rank(b, rank);
	if (i < 0) return 0;
	if (score) *score = b->scores[i];
	return 1;
}
EXPORT int NGSTournamentBracket_GetRankOfParticipant(intptr_t h, intptr_t user) { bracket_t *b = bracket_of(h); int i = participant(b, user); return i >= 0 ? rank_of(b, i) : -1; }
EXPORT int NGSTournamentBracket_GetScoreOfParticipant(intptr_t h, intptr_t user, int64_t *score)
{
	bracket_t *b = bracket_of(h);
	int i = participant(b, user);
	if (i < 0) return 0;
	if (score) *score = b->scores[i];
	return 1;
}
EXPORT int NGSTournamentBracket_GetRankAndScoreOfParticipant(intptr_t h, intptr_t user, int *rank, int64_t *score)
{
	bracket_t *b = bracket_of(h);
	int i = participant(b, user);
	if (i < 0) return 0;
	if (rank) *rank = rank_of(b, i);
	if (score) *score = b->scores[i];
	return 1;
}
/** The local user's score in the bracket, while the play window is open. */
EXPORT int NGSTournamentBracket_SubmitScoreToServer(intptr_t h, int64_t score)
{
	bracket_t *b = bracket_of(h);
	int64_t now = now_ms();
	int i = participant(b, HANDLE(S.local));
	if (!b) return SO_INVALID_OBJECT;
	if (i < 0 || now < b->round->tour->play_start || now > b->round->tour->play_end) return SO_NOT_AVAILABLE;
	db_open();
	jv *e = my_entry(b->round);
	if (e) jget(e, "score")->n = (uint64_t)score;
	D.changed = 1;
	refresh_round(b->round);
	db_close();
	notify(h, "ReceiveNotifyObjectFinishedSendToServer", NULL);
	return SO_PENDING;
}
EXPORT int NGSTournamentBracket_GetPrizeForRank(intptr_t h, int64_t rank) { bracket_t *b = bracket_of(h); return b && rank >= 1 && rank <= b->round->tour->nprizes; }

/* ---------------------------------------------------------------- tamper prevention */

/*
 * A digest store: one line "key digest" for each key, then a line "#digest" over the lines before
 * it, so a store changed outside the library no longer validates. A key's digest is FNV-1a over
 * the key and the data.
 */
static uint64_t digest(const char *key, const unsigned char *data, int size)
{
	uint64_t h = fnv(FNV_START, key ? key : "", strlen(key ? key : "") + 1);
	return fnv(h, data, data && size > 0 ? (size_t)size : 0);
}
static tamper_t *tamper_of(intptr_t h) { return object_of(h, K_TAMPER); }
EXPORT intptr_t NGS_TamperPreventionCreate(const char *path, int *existed, int *valid)
{
	if (!path || !path[0]) return 0;
	tamper_t *t = make(sizeof(tamper_t), K_TAMPER, 0);
	t->path = dupstr(path);
	FILE *f = fopen(path, "r");
	int ok = 1;
	if (f) {
		char line[4096];
		text_t body = { 0 };
		int sealed = 0;
		tput(&body, "", 0);
		while (fgets(line, sizeof line, f)) {
			if (line[0] == '#') { sealed = (strtoull(line + 1, NULL, 16) == fnv(FNV_START, body.s, body.len)); break; }
			tstr(&body, line);
			char *space = strrchr(line, ' ');
			if (!space) continue;
			*space = 0;
			t->digests = grow(t->digests, t->count, sizeof(uint64_t));
			t->digests[t->count] = strtoull(space + 1, NULL, 16);
			PUSH(t->keys, t->count, dupstr(line));
		}
		fclose(f);
		free(body.s);
		ok = sealed && access(path, W_OK) == 0;
	}
	if (existed) *existed = (f != NULL);
	if (valid) *valid = ok;
	return HANDLE(t);
}
EXPORT void NGS_TamperPreventionDestroy(intptr_t h) { release(h, K_TAMPER); }
EXPORT int NGS_SetDigestForKey(intptr_t h, const char *key, const unsigned char *data, int size)
{
	tamper_t *t = tamper_of(h);
	if (!t || !key || strchr(key, '\n')) return 0;
	for (int i = 0; i < t->count; i++) if (streq(t->keys[i], key)) { t->digests[i] = digest(key, data, size); return 1; }
	t->digests = grow(t->digests, t->count, sizeof(uint64_t));
	t->digests[t->count] = digest(key, data, size);
	PUSH(t->keys, t->count, dupstr(key));
	return 1;
}
/** True when the data gives the digest stored for the key. */
EXPORT int NGS_TestDigestForKey(intptr_t h, const char *key, const unsigned char *data, int size)
{
	tamper_t *t = tamper_of(h);
	for (int i = 0; t && i < t->count; i++) if (streq(t->keys[i], key)) return t->digests[i] == digest(key, data, size);
	return 0;
}
EXPORT int NGS_TamperPreventionPersist(intptr_t h)
{
	tamper_t *t = tamper_of(h);
	text_t body = { 0 };
	char line[64];
	if (!t) return 0;
	tput(&body, "", 0);
	for (int i = 0; i < t->count; i++) {
		tstr(&body, t->keys[i]);
		snprintf(line, sizeof line, " %016llx\n", (unsigned long long)t->digests[i]);
		tstr(&body, line);
	}
	FILE *f = fopen(t->path, "w");
	int ok = f != NULL;
	if (f) {
		fprintf(f, "%s#%016llx\n", body.s, (unsigned long long)fnv(FNV_START, body.s, body.len));
		ok = fclose(f) == 0;
	}
	free(body.s);
	return ok;
}

/* ---------------------------------------------------------------- object maps (JSON read by path) */

EXPORT intptr_t CObjectMap_CreateObjectRepresentationFromString(const char *json)
{
	jv *root = jparse(json);
	if (!root) return 0;
	objectmap_t *m = make(sizeof(objectmap_t), K_OBJECTMAP, 0);
	m->root = root;
	return HANDLE(m);
}
EXPORT void CObjectMap_destroy(intptr_t h) { release(h, K_OBJECTMAP); }
/** The value at the path, whose steps are object keys or array indexes; the value is good while the map lives. */
EXPORT jv *CObjectMap_getDataAt(intptr_t h, const char *path, const char *separator)
{
	objectmap_t *m = object_of(h, K_OBJECTMAP);
	jv *v = m ? m->root : NULL;
	size_t seplen = (separator && separator[0]) ? strlen(separator) : 0;
	const char *p = path ? path : "";
	while (v && *p) {
		const char *end = seplen ? strstr(p, separator) : NULL;
		size_t len = end ? (size_t)(end - p) : strlen(p);
		char step[1024];
		snprintf(step, sizeof step, "%.*s", (int)(len < sizeof step ? len : sizeof step - 1), p);
		if (v->type == J_OBJECT) v = jget(v, step);
		else if (v->type == J_ARRAY) {
			char *e;
			long i = strtol(step, &e, 10);
			v = (*e == 0 && step[0] && i >= 0 && i < v->count) ? v->items[i] : NULL;
		}
		else v = NULL;
		p += len;
		if (end) p += seplen;
	}
	return v;
}
EXPORT int CObjectMapValue_getType(jv *v) { return v ? v->type : J_NULL; }
EXPORT int CObjectMapBool_get(jv *v) { return v && v->type == J_BOOL && v->b; }
EXPORT uint64_t CObjectMapInt_get(jv *v) { return (v && v->type == J_INT) ? v->n : 0; }
EXPORT char *CObjectMapString_get(jv *v) { return dupstr(v && v->type == J_STRING ? v->s : ""); }

/* ---------------------------------------------------------------- system font: text to a PNG image */

static uint32_t crc_table[256];
static uint32_t crc32_of(uint32_t crc, const unsigned char *p, size_t n)
{
	if (!crc_table[1])
		for (uint32_t i = 0; i < 256; i++) {
			uint32_t c = i;
			for (int k = 0; k < 8; k++) c = (c & 1) ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			crc_table[i] = c;
		}
	crc = ~crc;
	for (size_t i = 0; i < n; i++) crc = crc_table[(crc ^ p[i]) & 255] ^ (crc >> 8);
	return ~crc;
}
static void put32(text_t *t, uint32_t v) { unsigned char b[4] = { (unsigned char)(v >> 24), (unsigned char)(v >> 16), (unsigned char)(v >> 8), (unsigned char)v }; tput(t, (char *)b, 4); }
static void chunk(text_t *png, const char *type, const unsigned char *data, size_t n)
{
	put32(png, (uint32_t)n);
	size_t start = png->len;
	tput(png, type, 4);
	if (n) tput(png, (const char *)data, n);
	put32(png, crc32_of(0, (unsigned char *)png->s + start, n + 4));
}
/* An RGBA image as PNG, its pixels in stored (uncompressed) deflate blocks. */
static text_t encode_png(const unsigned char *rgba, int w, int h)
{
	text_t png = { 0 }, raw = { 0 }, z = { 0 };
	unsigned char ihdr[13] = { 0 };
	for (int y = 0; y < h; y++) { tput(&raw, "", 1); tput(&raw, (const char *)rgba + (size_t)y * w * 4, (size_t)w * 4); }
	tput(&z, "\x78\x01", 2);
	uint32_t a = 1, b = 0;
	for (size_t i = 0; i < raw.len; i++) { a = (a + (unsigned char)raw.s[i]) % 65521; b = (b + a) % 65521; }
	for (size_t off = 0; off < raw.len || off == 0; ) {
		size_t n = raw.len - off > 65535 ? 65535 : raw.len - off;
		unsigned char head[5] = { (unsigned char)(off + n >= raw.len), (unsigned char)n, (unsigned char)(n >> 8), (unsigned char)~n, (unsigned char)(~n >> 8) };
		tput(&z, (char *)head, 5);
		tput(&z, raw.s + off, n);
		off += n;
		if (off >= raw.len) break;
	}
	put32(&z, (b << 16) | a);
	tput(&png, "\x89PNG\r\n\x1a\n", 8);
	ihdr[0] = (unsigned char)(w >> 24); ihdr[1] = (unsigned char)(w >> 16); ihdr[2] = (unsigned char)(w >> 8); ihdr[3] = (unsigned char)w;
	ihdr[4] = (unsigned char)(h >> 24); ihdr[5] = (unsigned char)(h >> 16); ihdr[6] = (unsigned char)(h >> 8); ihdr[7] = (unsigned char)h;
	ihdr[8] = 8; ihdr[9] = 6;
	chunk(&png, "IHDR", ihdr, 13);
	chunk(&png, "IDAT", (unsigned char *)z.s, z.len);
	chunk(&png, "IEND", NULL, 0);
	free(raw.s);
	free(z.s);
	return png;
}

static font_t *font_of(intptr_t h) { return object_of(h, K_FONT); }
EXPORT intptr_t SystemFont_New(const char *name, int height, int antialias)
{
	(void)name;
	font_t *f = make(sizeof(font_t), K_FONT, 0);
	f->height = height > 0 ? height : 12;
	f->antialias = antialias;
	return HANDLE(f);
}
EXPORT void SystemFont_Delete(intptr_t h) { release(h, K_FONT); }
EXPORT void SystemFont_ReleaseTextTexture(intptr_t h) { font_t *f = font_of(h); if (f) { free(f->png); f->png = NULL; f->size = 0; } }
/**
 * Draws the text one cell a character, the cell as wide as 3/5 of the font's height: each printed
 * character is a block of the font colour, spaces are background. Colours are 0xAARRGGBB.
 */
EXPORT int SystemFont_CreateTextTexture(intptr_t h, const char *text, uint32_t color, uint32_t background)
{
	font_t *f = font_of(h);
	int chars = 0, cell, w, ht;
	if (!f || !text || !text[0]) return 0;
	for (const unsigned char *p = (const unsigned char *)text; *p; p++) chars += (*p & 0xC0) != 0x80;
	cell = f->height * 3 / 5 > 0 ? f->height * 3 / 5 : 1;
	w = chars * cell;
	ht = f->height;
	unsigned char *px = malloc((size_t)w * ht * 4);
	if (!px) abort();
	int column = -1;
	for (const unsigned char *p = (const unsigned char *)text; *p; p++) {
		if ((*p & 0xC0) == 0x80) continue;
		column++;
		for (int y = 0; y < ht; y++)
			for (int x = column * cell; x < (column + 1) * cell; x++) {
				int inside = *p != ' ' && x - column * cell >= cell / 6 && x - column * cell < cell - cell / 6 && y >= ht / 5 && y < ht - ht / 8;
				uint32_t c = inside ? color : background;
				unsigned char *q = px + ((size_t)y * w + x) * 4;
				q[0] = (unsigned char)(c >> 16); q[1] = (unsigned char)(c >> 8); q[2] = (unsigned char)c; q[3] = (unsigned char)(c >> 24);
			}
	}
	text_t png = encode_png(px, w, ht);
	free(px);
	free(f->png);
	f->png = (unsigned char *)png.s;
	f->size = (int)png.len;
	return 1;
}
/** The PNG's size; with a buffer, the PNG is copied into it. */
EXPORT int SystemFont_GetTextTexture(intptr_t h, unsigned char *data)
{
	font_t *f = font_of(h);
	if (!f || !f->png) return 0;
	if (data) memcpy(data, f->png, (size_t)f->size);
	return f->size;
}
