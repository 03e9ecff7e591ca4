/* Shared body of the NAT tunnel SDK stand-ins (asusnatnlnc.c: client build for SelriNex's
 * natsdkclient, asusnatnln.c: server build for HomeBox_Server's natform). The includer defines
 * NATNL_LIB (library name), NATNL_TXT (width of the event's strings: 32 client, 64 server) and,
 * for the server, NATNL_APP_DATA (the event's trailing app_data pointer).
 *
 * Structs are laid out as the C# side marshals them (sequential, CharSet.Ansi, widths given there).
 * Events go to the caller's callback from threads of the stand-in's own, derived from the inputs:
 *   natnl_lib_init    INIT_OK when the config names a device and a SIP server, else INIT_FAILED
 *                     (also when already initialised); then (use_stun) NAT_TYPE_DETECTED with
 *                     this machine's address (as public address) and MAC
 *   natnl_make_call   MAKECALL_OK for a callee with a port pair that a running process has
 *                     registered (remote device id in para_info.ri), told through <dir>/natnl-<id>.calls;
 *                     MAKECALL_FAILED 480 for any other callee, 400 without callee or port
 *   natnl_reg_device  REG_OK; the device (registered until deinit or its process ends: it holds a
 *                     lock on its .calls file) then gets MAKECALL_OK (remote device id = the
 *                     caller's) for each call any process makes to it
 *   natnl_hangup_call HANGUP_OK / HANGUP_FAILED; natnl_lib_deinit DEINIT_OK
 *   IP_CHANGED when this machine's address changes while initialised.
 * Setting: <dir>/<NATNL_LIB>.events (dir = $NATNL_STUB_DIR, default /tmp), re-read when relevant;
 * words: natlimit (NAT_TYPE_DETECTED with status PJNATH_ESTUNTIMEDOUT), katimeout (an open call
 * gets KA_TIMEOUT, status 60002),
 * ipchanged (IP_CHANGED); katimeout and ipchanged are taken out of the file when raised. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pthread.h>
#include <fcntl.h>
#include <sys/file.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <netpacket/packet.h>

#define API __attribute__((visibility("default")))
#define NATNL_VERSION "1.0.0.0" /* also the FileVersion of stubs/natversion */

typedef struct { int log_level; char log_filename[256]; int log_file_flags; } log_cfg;
typedef struct { char local_data[6], external_data[6], local_ctl[6], external_ctl[6]; } user_ports;
typedef struct { int flag; int user_port_count; user_ports usrport[4]; } upnp_cfg;
typedef struct {
    char device_id[128]; char device_pwd[128];
    int sip_srv_cnt; char sip_srv[8][128];
    int stun_srv_cnt; char stun_srv[8][128];
    int force_to_use_ice; int use_turn; int turn_srv_cnt; char turn_srv[8][128];
    log_cfg lc; upnp_cfg uc;
    int use_stun, max_calls, use_tls, verify_server, tnl_timeout_sec, disable_sdp_compress,
        bandwidth_KBs_limit, is_server_side_app, idle_timeout_sec;
} natnl_config;
typedef struct { char Lport[6]; char Rport[6]; int qos_priority; } lrport_cfg;
typedef struct {
    int call_id; int event_code; char event_text[NATNL_TXT]; int status_code;
    char status_text[NATNL_TXT]; int ua_type; char session_id[NATNL_TXT]; int nat_type; int tnl_type;
    struct { struct { char user_id[64]; char device_id[NATNL_TXT]; char version[NATNL_TXT]; } ri;
             struct { char version[NATNL_TXT]; } li; } para_info;
    char local_ip[NATNL_TXT]; char public_ip[NATNL_TXT]; int upnp_port[4];
    char mac_address[NATNL_TXT]; int inst_id;
#ifdef NATNL_APP_DATA
    void *app_data;
#endif
} natnl_tnl_event;
typedef void (*natnl_e_cb)(natnl_tnl_event *ev);
typedef struct { natnl_e_cb cb; } natnl_callback;

enum { KA_TIMEOUT = 60002, NAT_TYPE_DETECTED = 60005, INIT_OK = 60100, INIT_FAILED, DEINIT_OK,
       DEINIT_FAILED, MAKECALL_OK, MAKECALL_FAILED, HANGUP_OK, HANGUP_FAILED, IP_CHANGED, REG_OK,
       REG_FAILED };
enum { SC_BAD_REQUEST = 400, SC_TEMPORARILY_UNAVAILABLE = 480, SC_CALL_TSX_DOES_NOT_EXIST = 481,
       SC_ESTUNTIMEDOUT = 370004, SC_ANOTHER_CALL = 60000003, SC_ALREADY_INITED = 60000004,
       SC_NOT_INITED = 60000005, SC_IP_CHANGED = 60000007 };

#define MAXC 16
struct qev { natnl_tnl_event ev; natnl_e_cb cb; struct qev *next; };
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static struct qev *head, *tail;
static int started, delivering, inited, registered, regfd = -1, use_stun, use_turn, max_calls, ncalls, next_call = 1;
static int calls[MAXC], ports[4];
static long seen; /* how much of this device's .calls file has been taken */
static char device[128], local_ip[64], mac[32];
static natnl_e_cb cb;

static const char *dir(void) { const char *d = getenv("NATNL_STUB_DIR"); return d && *d ? d : "/tmp"; }

/* The first up, non-loopback IPv4 interface: its address and MAC (loopback when there is none). */
static void machine_address(char *ip, char *hw)
{
    struct ifaddrs *all, *a, *p;
    strcpy(ip, "127.0.0.1"); strcpy(hw, "00:00:00:00:00:00");
    if (getifaddrs(&all)) return;
    for (a = all; a; a = a->ifa_next)
        if (a->ifa_addr && a->ifa_addr->sa_family == AF_INET && (a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK)) {
            inet_ntop(AF_INET, &((struct sockaddr_in *)a->ifa_addr)->sin_addr, ip, 64);
            for (p = all; p; p = p->ifa_next)
                if (p->ifa_addr && p->ifa_addr->sa_family == AF_PACKET && !strcmp(p->ifa_name, a->ifa_name)) {
                    unsigned char *m = ((struct sockaddr_ll *)p->ifa_addr)->sll_addr;
                    sprintf(hw, "%02x:%02x:%02x:%02x:%02x:%02x", m[0], m[1], m[2], m[3], m[4], m[5]);
                }
            break;
        }
    freeifaddrs(all);
}

/* Whether the setting file holds word; with take, the word is removed from the file. */
static int requested(const char *word, int take)
{
    char path[512], buf[1024], *w; size_t n; FILE *f;
    snprintf(path, sizeof path, "%s/%s.events", dir(), NATNL_LIB);
    if (!(f = fopen(path, "r"))) return 0;
    n = fread(buf, 1, sizeof buf - 1, f); buf[n] = 0; fclose(f);
    for (w = strstr(buf, word); w; w = strstr(w + 1, word))
        if ((w == buf || strchr(" \t\r\n,", w[-1])) && strchr(" \t\r\n,", w[strlen(word)])) break;
    if (w && take && (f = fopen(path, "w"))) { fwrite(buf, 1, w - buf, f); fputs(w + strlen(word), f); fclose(f); }
    return w != NULL;
}

static void *deliver(void *arg);

/* Queues an event for the delivering thread, started when none runs (mu held). */
static void push(int code, int status, const char *text, int call_id, const char *remote, const char *user)
{
    struct qev *q = calloc(1, sizeof *q);
    natnl_tnl_event *e = &q->ev;
    pthread_t t;
    e->call_id = call_id; e->event_code = code; e->status_code = status;
    snprintf(e->event_text, NATNL_TXT, "%s", text);
    snprintf(e->status_text, NATNL_TXT, "%s", status == 0 || status == 200 ? "OK" : text);
    e->ua_type = 0;
    if (call_id > 0) snprintf(e->session_id, NATNL_TXT, "%d-%d", (int)getpid(), call_id);
    e->nat_type = use_stun ? 2 : 0; /* open: the public address is the local one */
    e->tnl_type = use_stun ? 3 : use_turn ? 2 : 1;
    snprintf(e->para_info.ri.device_id, NATNL_TXT, "%s", remote ? remote : "");
    snprintf(e->para_info.ri.user_id, 64, "%s", user ? user : "");
    snprintf(e->para_info.li.version, NATNL_TXT, "%s", NATNL_VERSION);
    snprintf(e->local_ip, NATNL_TXT, "%s", local_ip);
    if (use_stun && status != SC_ESTUNTIMEDOUT) snprintf(e->public_ip, NATNL_TXT, "%s", local_ip);
    memcpy(e->upnp_port, ports, sizeof ports);
    snprintf(e->mac_address, NATNL_TXT, "%s", mac);
    q->cb = cb;
    if (tail) tail->next = q; else head = q;
    tail = q;
    if (!delivering && !pthread_create(&t, NULL, deliver, NULL)) { pthread_detach(t); delivering = 1; }
}

static void calls_file(char *path, const char *id) { snprintf(path, 512, "%s/natnl-%s.calls", dir(), id); }

/* Whether a running process holds the registration lock on this .calls file. */
static int is_registered(const char *path)
{
    int fd = open(path, O_RDONLY | O_CLOEXEC), held;
    if (fd < 0) return 0;
    held = flock(fd, LOCK_SH | LOCK_NB) != 0;
    close(fd);
    return held;
}

static int find_call(int id) { int i; for (i = 0; i < ncalls; i++) if (calls[i] == id) return i; return -1; }

/* What happens on its own while initialised (mu held): requested events, address change, calls in. */
static void poll_state(void)
{
    char ip[64], hw[32], path[512], line[256], caller[128], user[64];
    FILE *f;
    if (!inited) return;
    if (ncalls && requested("katimeout", 1)) push(KA_TIMEOUT, KA_TIMEOUT, "keep-alive timeout", calls[0], 0, 0);
    machine_address(ip, hw);
    if (strcmp(ip, local_ip) || requested("ipchanged", 1)) {
        strcpy(local_ip, ip); strcpy(mac, hw);
        push(IP_CHANGED, SC_IP_CHANGED, "ip changed", -1, 0, 0);
    }
    calls_file(path, device);
    if (!registered || !(f = fopen(path, "r"))) return;
    fseek(f, seen, SEEK_SET);
    for (; fgets(line, sizeof line, f); seen = ftell(f))
        if (sscanf(line, "%127s %63s", caller, user) == 2 && ncalls < MAXC) {
            calls[ncalls++] = next_call;
            push(MAKECALL_OK, 0, "call in", next_call++, caller, user);
        }
    fclose(f);
}

/* Calls the callback with the queued events in order, then ends: a thread that stays would stay
 * attached to the caller's runtime (and keep its application domain from unloading). */
static void *deliver(void *arg)
{
    struct qev *q;
    pthread_mutex_lock(&mu);
    while ((q = head)) {
        if (!(head = q->next)) tail = NULL;
        pthread_mutex_unlock(&mu);
        /* a call takes a moment to set up: its result comes after natnl_make_call has returned */
        if (q->ev.event_code == MAKECALL_OK || q->ev.event_code == MAKECALL_FAILED) usleep(200000);
        if (q->cb) q->cb(&q->ev); /* outside the lock: the callback may call back in */
        free(q);
        pthread_mutex_lock(&mu);
    }
    delivering = 0;
    pthread_mutex_unlock(&mu);
    return arg;
}

/* Never calls the callback itself: looks at the state twice a second. */
static void *watch(void *arg)
{
    for (;; usleep(500000)) {
        pthread_mutex_lock(&mu);
        poll_state();
        pthread_mutex_unlock(&mu);
    }
    return arg;
}

API int natnl_lib_init(natnl_config *cfg, natnl_callback *natnl_cb)
{
    pthread_t t;
    int i, sip = 0;
    pthread_mutex_lock(&mu);
    if (inited) { /* told to the callback given now, which from here on gets the events */
        cb = natnl_cb->cb;
        push(INIT_FAILED, SC_ALREADY_INITED, "already initialised", -1, 0, 0);
        pthread_mutex_unlock(&mu);
        return SC_ALREADY_INITED;
    }
    if (!started && !pthread_create(&t, NULL, watch, NULL)) { pthread_detach(t); started = 1; }
    cb = natnl_cb->cb;
    snprintf(device, sizeof device, "%s", cfg->device_id);
    use_stun = cfg->use_stun; use_turn = cfg->use_turn;
    max_calls = cfg->max_calls > 0 && cfg->max_calls < MAXC ? cfg->max_calls : MAXC;
    for (i = 0; i < 4; i++) ports[i] = cfg->uc.flag && i < cfg->uc.user_port_count ? atoi(cfg->uc.usrport[i].external_data) : 0;
    for (i = 0; i < cfg->sip_srv_cnt && i < 8; i++) sip |= cfg->sip_srv[i][0] != 0;
    machine_address(local_ip, mac);
    if (!device[0] || !sip) {
        push(INIT_FAILED, SC_BAD_REQUEST, !device[0] ? "no device id" : "no sip server", -1, 0, 0);
        pthread_mutex_unlock(&mu);
        return SC_BAD_REQUEST;
    }
    inited = 1; ncalls = 0; registered = 0;
    push(INIT_OK, 0, "init ok", -1, 0, 0);
    if (use_stun) {
        if (requested("natlimit", 0)) push(NAT_TYPE_DETECTED, SC_ESTUNTIMEDOUT, "stun timed out", -1, 0, 0);
        else push(NAT_TYPE_DETECTED, 0, "nat type detected", -1, 0, 0);
    }
    pthread_mutex_unlock(&mu);
    return 0;
}

API int natnl_lib_deinit(void)
{
    char path[512];
    pthread_mutex_lock(&mu);
    if (!inited) { pthread_mutex_unlock(&mu); return SC_NOT_INITED; }
    if (registered) { calls_file(path, device); unlink(path); close(regfd); regfd = -1; }
    inited = 0; registered = 0; ncalls = 0;
    push(DEINIT_OK, 0, "deinit ok", -1, 0, 0);
    pthread_mutex_unlock(&mu);
    return 0;
}

API int natnl_reg_device(void)
{
    char path[512];
    int r = 0;
    pthread_mutex_lock(&mu);
    calls_file(path, device);
    if (!inited) r = SC_NOT_INITED;
    else if (!registered && (strchr(device, '/') || (regfd = open(path, O_WRONLY | O_CREAT | O_CLOEXEC, 0666)) < 0
                             || flock(regfd, LOCK_EX | LOCK_NB) || ftruncate(regfd, 0))) {
        if (regfd >= 0) { close(regfd); regfd = -1; }
        r = SC_BAD_REQUEST; push(REG_FAILED, r, "cannot register", -1, 0, 0);
    }
    else { if (!registered) seen = 0; registered = 1; push(REG_OK, 0, "registered", -1, 0, 0); }
    pthread_mutex_unlock(&mu);
    return r;
}

API int natnl_make_call(const char *device_id, int srv_port_count, lrport_cfg *lr_port, int *call_id, const char *user_id, int timeout_sec)
{
    char path[512];
    FILE *f;
    pthread_mutex_lock(&mu);
    if (!inited) { pthread_mutex_unlock(&mu); return SC_NOT_INITED; }
    if (ncalls >= max_calls) { pthread_mutex_unlock(&mu); return SC_ANOTHER_CALL; }
    *call_id = next_call++;
    if (!device_id || !device_id[0] || strchr(device_id, '/') || srv_port_count < 1 || !lr_port[0].Lport[0])
        push(MAKECALL_FAILED, SC_BAD_REQUEST, "no callee or port", *call_id, device_id, user_id);
    else if (calls_file(path, device_id), !is_registered(path) || !(f = fopen(path, "a")))
        push(MAKECALL_FAILED, SC_TEMPORARILY_UNAVAILABLE, "callee not registered", *call_id, device_id, user_id);
    else {
        calls[ncalls++] = *call_id;
        fprintf(f, "%s %s\n", device, user_id && user_id[0] ? user_id : "-"); fclose(f);
        push(MAKECALL_OK, 0, "call made", *call_id, device_id, user_id);
    }
    pthread_mutex_unlock(&mu);
    return 0;
}

API int natnl_hangup_call(int call_id)
{
    int i, r = 0;
    pthread_mutex_lock(&mu);
    if (!inited) r = SC_NOT_INITED;
    else if ((i = find_call(call_id)) < 0) { r = SC_CALL_TSX_DOES_NOT_EXIST; push(HANGUP_FAILED, r, "no such call", call_id, 0, 0); }
    else { calls[i] = calls[--ncalls]; push(HANGUP_OK, 0, "hung up", call_id, 0, 0); }
    pthread_mutex_unlock(&mu);
    return r;
}
