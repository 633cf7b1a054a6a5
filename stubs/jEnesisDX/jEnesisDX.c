/* Stand-in for the native jEnesisDX emulator library. No CPU, video or sound chip is emulated:
 * it keeps the ROM, work RAM, battery RAM, a frame counter and two pads, draws a frame from the
 * ROM bytes and the frame counter with a strip of one cell per pad button, saves and restores
 * that state, and keeps rewind snapshots. One mutex guards it all. */
#include <lz4.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define W 320
#define H 240
#define STATE_SIZE 0x2254C
#define BUTTONS 12
#define FRAME_US 16667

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
    U;
    return 1;
}

void ShutDownJenesis(void)
{
    L;
    free(rom);
    free(rewind_states);
    rom = NULL;
    rewind_states = NULL;
    rom_size = rewind_max = rewind_count = rewind_given = 0;
    U;
}

void UpdateJenesis(void) { L; run_frame(); U; }
void UpdateSinglePlayJenesis(void) { L; run_frame(); U; }

void UpdateInMicroJenesis(int us)
{
    L;
    for (micro_us += us; micro_us >= FRAME_US; micro_us -= FRAME_US)
        run_frame();
    U;
}

void GetFrameBufferJenesis(uint8_t *buffer, int width, int height) { L; render(&st, buffer); U; }

void UpdateInputJenesis(const uint8_t *p1, const uint8_t *p2)
{
    L;
    memcpy(st.pads[0], p1, BUTTONS);
    memcpy(st.pads[1], p2, BUTTONS);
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
