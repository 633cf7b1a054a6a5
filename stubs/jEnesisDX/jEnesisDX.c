/* Stand-in for the native jEnesisDX emulator library. No CPU, video or sound chip is emulated:
 * it keeps the ROM, work RAM, battery RAM, a frame counter and two pads, draws a frame from the
 * ROM bytes and the frame counter with a strip of one cell per pad button, saves and restores
 * that state, and keeps rewind snapshots. One mutex guards it all. Two players play over TCP:
 * each frame a side sends its local pad and waits for the peer's, and an online thread a
 * connection reads what the peer sends. */
#include <arpa/inet.h>
#include <lz4.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define W 320
#define H 240
#define STATE_SIZE 0x2254C
#define BUTTONS 12
#define FRAME_US 16667
#define MSG 49 /* a message: its type ('H'ello, rom 'N'ame, 'P'ad, 'Q'uit) and 48 bytes */
#define NAME_AT 0x150
#define QUEUE 64

typedef void (*handler_fn)(const char *);

typedef struct {
    uint8_t ram[0x10000];
    uint8_t bram[0x8000];
    uint32_t frame;
    uint8_t pads[2][BUTTONS];
} state_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static state_t st;
static uint8_t *rom;
static uint32_t rom_size;
static int six_buttons, sound, sound_focus, paused, background, micro_us;
static char bram_path[4096];
static state_t *rewind_states;
static int rewind_max, rewind_count, rewind_given;
static pthread_cond_t arrived = PTHREAD_COND_INITIALIZER;
static handler_fn handlers[5]; /* waiting, close waiting, with code, with retry, wrong rom */
static int listen_fd = -1, peer_fd = -1, is_host, connected, mp_mode, sent, waiting_shown, has_peer_name;
static uint32_t server_address, server_port;
static uint8_t local_pad[BUTTONS], peer_pads[QUEUE][BUTTONS], peer_name[48];
static int queued, queue_head;
static double wait_start;

static void net_frame(void), close_all(void), check_names(void), send_msg(char type, const void *data, int size);

#define L pthread_mutex_lock(&mu)
#define U pthread_mutex_unlock(&mu)

static int pressed(const state_t *s, int pad, int b)
{
    return s->pads[pad][b] && (b < 8 || six_buttons);
}

/* RGB24: a picture from the ROM bytes and the frame counter, under a strip of 24 cells along
 * the first rows, white while that button of that pad counts as pressed. */
static void render(const state_t *s, uint8_t *out)
{
    for (int y = 0; y < H; y++)
        for (int x = 0; x < W; x++) {
            uint8_t *p = out + (y * W + x) * 3;
            uint8_t v = rom_size ? rom[(x * 7 + y * 13 + s->frame * 3) % rom_size] : 0;
            int cell = x / (W / 24);
            if (y < 8)
                p[0] = p[1] = p[2] = cell < 24 && pressed(s, cell / BUTTONS, cell % BUTTONS) ? 255 : 0;
            else {
                p[0] = v;
                p[1] = v + x;
                p[2] = v + y + s->frame;
            }
        }
}

/* One frame unless paused; a rewind snapshot is kept each second, the oldest dropped. */
static void run_frame(void)
{
    if (paused)
        return;
    st.frame++;
    if (rewind_max && !rewind_given && st.frame % 60 == 0) {
        if (rewind_count == rewind_max)
            memmove(rewind_states, rewind_states + 1, --rewind_count * sizeof(state_t));
        rewind_states[rewind_count++] = st;
    }
}

static int write_file(const char *path, const void *data, size_t size)
{
    FILE *f = fopen(path, "wb");
    if (!f)
        return 0;
    int ok = fwrite(data, 1, size, f) == size;
    return fclose(f) == 0 && ok;
}

static int read_file(const char *path, void *data, size_t size)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return 0;
    int ok = fread(data, 1, size, f) == size;
    fclose(f);
    return ok;
}

void InitJenesis(void)
{
    L;
    memset(&st, 0, sizeof st);
    paused = background = micro_us = six_buttons = 0;
    U;
}

int StartGameJenesis(const uint8_t *data, int size)
{
    L;
    free(rom);
    rom = malloc(size);
    memcpy(rom, data, size);
    rom_size = size;
    if (mp_mode && size >= NAME_AT + 48) {
        send_msg('N', rom + NAME_AT, 48);
        check_names();
    }
    U;
    return 1;
}

void ShutDownJenesis(void)
{
    L;
    close_all();
    free(rom);
    free(rewind_states);
    rom = NULL;
    rewind_states = NULL;
    rom_size = rewind_max = rewind_count = rewind_given = 0;
    U;
}

void UpdateJenesis(void)
{
    if (mp_mode) {
        net_frame();
        return;
    }
    L;
    run_frame();
    U;
}
void UpdateSinglePlayJenesis(void) { L; run_frame(); U; }

void UpdateInMicroJenesis(int us)
{
    L;
    for (micro_us += us; micro_us >= FRAME_US; micro_us -= FRAME_US)
        run_frame();
    U;
}

void GetFrameBufferJenesis(uint8_t *buffer, int width, int height) { L; render(&st, buffer); U; }

/* In two-player play the first pad is the local player's, sent to the peer each frame. */
void UpdateInputJenesis(const uint8_t *p1, const uint8_t *p2)
{
    L;
    memcpy(local_pad, p1, BUTTONS);
    if (!mp_mode) {
        memcpy(st.pads[0], p1, BUTTONS);
        memcpy(st.pads[1], p2, BUTTONS);
    }
    U;
}

void UpdateInputP1Jenesis(const uint8_t *p) { L; memcpy(st.pads[0], p, BUTTONS); U; }
void UpdateInputP2Jenesis(const uint8_t *p) { L; memcpy(st.pads[1], p, BUTTONS); U; }
void EnableSixButtonControllJenesis(int enable) { L; six_buttons = enable; U; }
void EnableSoundJenesis(int enable) { L; sound = enable; U; }
void UpdateContext(int focus) { L; sound_focus = focus; U; }
void OnPauseJenesis(void) { L; paused = 1; U; }
void OnResumeJenesis(void) { L; paused = 0; U; }
void OnEnterBackGroundJenesis(void) { L; background = 1; U; }
void OnEnterForeGroundJenesis(void) { L; background = 0; U; }

/* The state: RAM, battery RAM, frame counter and pads, then zeros up to STATE_SIZE. */
void GetStateJenesis(uint8_t *state)
{
    L;
    memset(state, 0, STATE_SIZE);
    memcpy(state, &st, sizeof st);
    U;
}

void SetStateJenesis(const uint8_t *state) { L; memcpy(&st, state, sizeof st); U; }

int SaveGameJenesis(const char *path)
{
    uint8_t state[STATE_SIZE];
    GetStateJenesis(state);
    return write_file(path, state, STATE_SIZE);
}

int LoadGameJenesis(const char *path, int crc)
{
    uint8_t state[STATE_SIZE];
    if (!read_file(path, state, STATE_SIZE))
        return 0;
    SetStateJenesis(state);
    return 1;
}

void SetBramSavePath(const char *path) { L; snprintf(bram_path, sizeof bram_path, "%s", path); U; }
void LoadBram(void) { L; read_file(bram_path, st.bram, sizeof st.bram); U; }
void SaveBram(void) { L; write_file(bram_path, st.bram, sizeof st.bram); U; }

int LZ4Compress(const char *src, char *dst, int size, int max)
{
    return LZ4_compress_default(src, dst, size, max);
}

int LZ4DeCompress(const char *src, char *dst, int size, int max)
{
    return LZ4_decompress_safe(src, dst, size, max);
}

static uint8_t *ram_at(uint32_t address) { return &st.ram[address & 0xFFFF]; }

int GetValueAtJenesis(uint32_t address, int is_short, int is_decimal)
{
    int n = is_short ? 2 : 4;
    uint32_t value = 0;
    L;
    for (int i = 0; i < n; i++)
        value = value << 8 | *ram_at(address + i);
    U;
    return (int)value;
}

void WriteValueAtJenesis(uint32_t address, uint32_t value, int is_short)
{
    int n = is_short ? 2 : 4;
    L;
    for (int i = 0; i < n; i++)
        *ram_at(address + i) = value >> 8 * (n - 1 - i);
    U;
}

uint8_t GetByteAtJenesis(uint32_t address) { L; uint8_t v = *ram_at(address); U; return v; }
void WriteByteAtJenesis(uint32_t address, uint32_t value) { L; *ram_at(address) = value; U; }

uint8_t GetRomAtJenesis(uint32_t address)
{
    L;
    uint8_t v = address < rom_size ? rom[address] : 0;
    U;
    return v;
}

void WriteRomAtJenesis(uint32_t address, uint8_t value)
{
    L;
    if (address < rom_size)
        rom[address] = value;
    U;
}

void SetupGameReWindStateJenesis(int seconds)
{
    L;
    free(rewind_states);
    rewind_states = calloc(seconds, sizeof(state_t));
    rewind_max = seconds;
    rewind_count = rewind_given = 0;
    U;
}

/* The stored snapshots' frames, newest first, one a call; then false. */
int GetFrameRewindBufferJenesis(uint8_t *buffer, int width, int height)
{
    L;
    int more = rewind_given < rewind_count;
    if (more)
        render(&rewind_states[rewind_count - ++rewind_given], buffer);
    U;
    return more;
}

/* Restores the oldest snapshot given and clears them all. */
void LoadGameReWindStateJenesis(void)
{
    L;
    if (rewind_given)
        st = rewind_states[rewind_count - rewind_given];
    rewind_count = rewind_given = 0;
    U;
}

/* ---- two players ---- */

static void call(int handler, const char *text)
{
    if (handlers[handler])
        handlers[handler](text);
}

void SetShowWaitingDialogFunc(void *fnc, handler_fn cb) { L; handlers[0] = cb; U; }
void SetCloseWaitingDialogFunc(void *fnc, handler_fn cb) { L; handlers[1] = cb; U; }
void SetShowWaitingDialogWithCodeFunc(void *fnc, handler_fn cb) { L; handlers[2] = cb; U; }
void SetShowWaitingDialogWithRetryFunc(void *fnc, handler_fn cb) { L; handlers[3] = cb; U; }
void SetShowWrongRomNameDialogFunc(void *fnc, handler_fn cb) { L; handlers[4] = cb; U; }

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void send_msg(char type, const void *data, int size)
{
    uint8_t m[MSG] = { type };
    memcpy(m + 1, data, size);
    if (peer_fd >= 0)
        send(peer_fd, m, MSG, MSG_NOSIGNAL);
}

static void check_names(void)
{
    if (has_peer_name && rom_size >= NAME_AT + 48) {
        has_peer_name = 0;
        if (memcmp(peer_name, rom + NAME_AT, 48))
            call(4, "");
    }
}

/* Called with the lock held: the host waits for the client with the room code, the client
 * offers to retry. */
static void lost(void)
{
    char code[16];
    peer_fd = -1;
    connected = queued = sent = waiting_shown = 0;
    snprintf(code, sizeof code, "%u", server_address);
    call(is_host ? 2 : 3, is_host ? code : "");
}

/* Reads the peer's messages until the connection ends; a quit counts as lost. */
static void *online(void *arg)
{
    int fd = (int)(intptr_t)arg;
    uint8_t m[MSG];
    while (recv(fd, m, MSG, MSG_WAITALL) == MSG && m[0] != 'Q') {
        L;
        if (m[0] == 'H')
            connected = 1;
        else if (m[0] == 'N') {
            memcpy(peer_name, m + 1, 48);
            has_peer_name = 1;
            check_names();
        } else if (m[0] == 'P' && queued < QUEUE) {
            memcpy(peer_pads[(queue_head + queued++) % QUEUE], m + 1, BUTTONS);
            pthread_cond_signal(&arrived);
        }
        U;
    }
    L;
    if (peer_fd == fd)
        lost();
    U;
    close(fd);
    return NULL;
}

static void start_online(int fd)
{
    pthread_t thread;
    peer_fd = fd;
    pthread_create(&thread, NULL, online, (void *)(intptr_t)fd);
    pthread_detach(thread);
}

static int accept_peer(void)
{
    int fd = listen_fd >= 0 && peer_fd < 0 ? accept(listen_fd, NULL, NULL) : -1;
    if (fd < 0)
        return 0;
    start_online(fd);
    connected = 1;
    send_msg('H', "", 0);
    return 1;
}

static void close_all(void)
{
    int fd = peer_fd;
    peer_fd = -1;
    if (fd >= 0)
        shutdown(fd, SHUT_RDWR);
    if (listen_fd >= 0)
        close(listen_fd);
    listen_fd = -1;
    connected = mp_mode = is_host = queued = sent = waiting_shown = 0;
}

/* Listens on host:port without blocking; host's IPv4 address as a number, 0 when it can't. */
uint32_t CreateServerJenesis(const char *host, uint32_t port)
{
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(port) };
    int one = 1, fd = socket(AF_INET, SOCK_STREAM | SOCK_NONBLOCK, 0);
    L;
    close_all();
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (inet_pton(AF_INET, host, &a.sin_addr) != 1 || bind(fd, (struct sockaddr *)&a, sizeof a) || listen(fd, 1)) {
        close(fd);
        U;
        return 0;
    }
    listen_fd = fd;
    is_host = 1;
    server_address = ntohl(a.sin_addr.s_addr);
    server_port = port;
    U;
    return server_address;
}

void WaitingForClientConnectedJenesis(void) { L; accept_peer(); U; }
int IsClientConnectedJenesis(void) { L; int c = is_host && connected; U; return c; }
int IsClientConnectedtoServerJenesis(void) { L; int c = !is_host && connected; U; return c; }
void SetEmulatorForMultiPlayerJenesis(void) { L; mp_mode = 1; U; }
int IsInMultiplayerModeJenesis(void) { L; int m = mp_mode; U; return m; }
void DestroyedClientServerJenesis(void) { L; close_all(); U; }
void SendQuitMessageToOther(void) { L; send_msg('Q', "", 0); U; }

/* The online thread always runs here, so there is nothing to force. */
void ForcedOnlineThreadUpdateJenesis(int enable)
{
}

static int connect_to_server(void)
{
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(server_port), .sin_addr.s_addr = htonl(server_address) };
    int fd;
    /* Only this machine is reachable here: other addresses fail at once, as an unreachable host. */
    if (server_address >> 24 != 127 || (fd = socket(AF_INET, SOCK_STREAM, 0)) < 0)
        return 0;
    if (connect(fd, (struct sockaddr *)&a, sizeof a)) {
        close(fd);
        return 0;
    }
    start_online(fd);
    return 1;
}

int CreateClientJenesis(uint32_t address, uint32_t port)
{
    L;
    close_all();
    server_address = address;
    server_port = port;
    int ok = connect_to_server();
    U;
    return ok;
}

void ClientReConnectJenesis(void)
{
    L;
    if (!connect_to_server())
        call(3, "");
    U;
}

/* A two-player frame: sends the local pad once, then waits a little for the peer's; the host is
 * player 1. A peer late by more than a second gets the waiting dialog until it comes. */
static void net_frame(void)
{
    L;
    if (is_host && accept_peer())
        call(1, "");
    if (connected && !paused) {
        if (!sent) {
            send_msg('P', local_pad, BUTTONS);
            sent = 1;
            wait_start = now();
        }
        double until = now() + 0.05;
        struct timespec t = { (time_t)until, (long)((until - (time_t)until) * 1e9) };
        while (!queued && connected && !pthread_cond_timedwait(&arrived, &mu, &t))
            ;
        if (queued) {
            memcpy(st.pads[!is_host], local_pad, BUTTONS);
            memcpy(st.pads[is_host], peer_pads[queue_head], BUTTONS);
            queue_head = (queue_head + 1) % QUEUE;
            queued--;
            sent = 0;
            run_frame();
            if (waiting_shown) {
                waiting_shown = 0;
                call(1, "");
            }
        } else if (connected && !waiting_shown && now() - wait_start > 1) {
            waiting_shown = 1;
            call(0, "");
        }
    }
    U;
}
