/*
 * Stand-in for the devices that metrologia drives, and for a Windows call.
 *
 * This library replaces the LTR22 module library (ltr22api), the TE01 calibration
 * stand library and kernel32's Sleep.  It simulates the TE01 stand
 * wired to LTR22 modules in the slots of one crate: what the program measures is
 * computed from what it set.  It is not the maker's code; the layouts below are the
 * ones the program reads and writes.  Mono loads it through the <dllmap> of App.config.
 *
 * TLTR22 (byte offsets):
 *   +0   int     handle of the open module (0: closed)
 *   +4   uint    LTR service address    +8 ushort port    +10 ushort slot (1..16)
 *   +12  char[16] crate serial
 *   +40  byte    input mode applied by LTR22_SetConfig: 0 DC, 1 AC (DC removed)
 *   +44  byte[4] range number of each channel (LTR22_SetADCRange, LTR22_SetConfig)
 *   +48  byte    1: synchronisation master (LTR22_SetSyncPriority)
 *   +52  byte    frequency divisor n (1..15)   +53 byte 1: 20 MHz / 128 / 3 / n, 0: / 2 / n
 *   +56  int     index of the sampling frequency in the 25 frequencies, ascending
 *   +96  char[24] serial number
 *   +660 calibration: channel c at c*2400, frequency index f at f*96, 24 floats:
 *        [0..5] offset, [6..11] scale, [18..23] user scale, by range number
 *   Range numbers: 0 = 1 V, 1 = 0.3 V, 2 = 0.1 V, 3 = 0.03 V, 4 = 10 V, 5 = 3 V.
 *   Data words (LTR22_Recv): bits 0..15 the code (two's complement), bits 16..17 the
 *   channel; four channels in turn.  Code 32768 * U / range, clipped to -32768..32767.
 *
 * TE01 (byte offsets):
 *   +33  sbyte   fast DAC mode: bit 0 plays the sine table from RAM, bit 1 output up to 1 MHz
 *   +34  short   fast DAC lowest output, mV      +36 short highest output, mV
 *   +38  sbyte   slow DAC range: 0 +-10000 mV, 1 +-4096, 2 +-250, 3 zero
 *   +39  ushort  slow DAC code, 32768 = 0 V
 *   +41  sbyte   "ADC U" (voltmeter) range: span 24400, 12200, 500, 125, 31.25 mV
 *   +42  short   points of the RAM table played per period of the sine
 *   +44  sbyte   voltmeter source: 0 terminals 1:1, 1 terminals 1:10, 2 fast DAC,
 *                3 slow DAC U+, 4 slow DAC U- (= -U+), 5..13 no signal on this stand
 *   +50  byte    hardware revision (0x17: TE01A11, with the 1 MHz output)
 *   +52  byte    A-module: bits 0-1 what drives the + inputs of the channels
 *                (1 slow DAC U+, 2 fast DAC, else nothing), bits 2-3 the - inputs
 *                (1 slow DAC U-, 3 fast DAC, else ground), bits 4-5 their common
 *                point (1 fast DAC: common-mode signal, else ground)
 *   +53  byte    terminals: 1 wired to the + inputs of the channels, else open
 *   +54  byte    nonzero: channels switched to the external inputs (nothing there)
 *   +70  uint    last 24-bit voltmeter code (TE01GetData)
 *   +82  short   fast DAC DC level, mV     +84 double sine frequency, Hz
 *   +92  double[5] voltmeter scale   +132 double[5] voltmeter offset (by range): the EEPROM's
 *                correction of the voltmeter's own error, mV = raw mV * scale + offset
 *   +176 double  sine amplitude, mV
 *   +300 double[4] slow DAC scale    +332 double[4] slow DAC offset (by range): the EEPROM's
 *                correction of the slow DAC's own error, the level set = mV * scale + offset
 * TE01SetConfiguration masks: 0x1000 slow DAC, 0x2000 voltmeter range, 0x4000 fast DAC
 * (mode, limits, level, table, frequency, amplitude), 0x8000 commutation and voltmeter
 * source; 0xFF00 everything.  Memory words: RAM at 0..0xFFFF, EEPROM at 0x100000..0x10FFFF.
 */
#include <math.h>
#include <stdint.h>
#include <string.h>
#include <stdio.h>
#include <time.h>
#include <unistd.h>

#define CHANNELS 4
#define SLOTS 16
#define CALIB_OFFSET 660
#define CALIB_SIZE (CHANNELS * 2400)
#define MEMORY_WORDS 0x10000
#define EEPROM_BASE 0x100000u

#define AT(p, type, offset) (*(type *)((uint8_t *)(p) + (offset)))

enum { ERR_OK = 0, ERR_NOT_OPEN = -1, ERR_ARGUMENT = -2, ERR_TIMEOUT = -3, ERR_FLASH = -4 };

static const double RangeMv[6] = { 1000, 300, 100, 30, 10000, 3000 };
static const int FreqDiskr[25] = {
    3472, 3720, 4006, 4340, 4734, 5208, 5580, 5787, 6009, 6510, 7102, 7440, 7812,
    8680, 9765, 10416, 11160, 13020, 15625, 17361, 19531, 26041, 39062, 52083, 78125 };

/* Errors of the module's channels before calibration */
static const double GainError[CHANNELS] = { 0.006, -0.004, 0.008, -0.005 };
static const double OffsetCodes[CHANNELS] = { 90, -60, 120, -75 };
static const double CommonModeLeak[CHANNELS] = { 1.0e-4, 1.6e-4, 0.8e-4, 1.3e-4 };
static const double DelayUs[CHANNELS] = { 0.0, 1.5, 3.0, 4.5 };
static const double NoiseCodes = 1.5;

/* The stand's own errors, by range: out = in * gain + offset (mV); its EEPROM holds the coefficients that undo them */
static const double VoltmeterGain[5] = { 1.0031, 1.0024, 0.9978, 1.0042, 0.9965 };
static const double VoltmeterOffset[5] = { 2.7, -1.6, 0.09, -0.03, 0.011 };
static const double SlowDacGain[4] = { 1.0018, 1.0021, 1.0033, 1.0 };
static const double SlowDacOffset[4] = { -2.2, 1.2, 0.14, 0.0 };

typedef struct {
    int open, running, armed, ac;
    double fs, t0;
    uint64_t frame;
    uint8_t flash[CALIB_SIZE];
    int flash_ready;
} Module;

static Module modules[SLOTS + 1];

static struct {
    int fdac_mode, fdac_points;
    double fdac_low, fdac_high, fdac_level, fdac_freq, fdac_amp, fdac_start;
    int sdac_range, sdac_code, uadc_range, uadc_source;
    int amodule, terminals, external;
    uint16_t memory[2][MEMORY_WORDS];
    int revision;
} stand = { .fdac_low = -10000, .fdac_high = 10000, .revision = 0x17 };

static uint64_t random_state = 0x9E3779B97F4A7C15ull;

static double stand_time(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static double gauss(void)
{
    double u1, u2;
    random_state ^= random_state << 13; random_state ^= random_state >> 7; random_state ^= random_state << 17;
    u1 = ((random_state >> 11) + 1.0) / 9007199254740993.0;
    random_state ^= random_state << 13; random_state ^= random_state >> 7; random_state ^= random_state << 17;
    u2 = (random_state >> 11) / 9007199254740992.0;
    return sqrt(-2.0 * log(u1)) * cos(2.0 * M_PI * u2);
}

void Sleep(uint32_t milliseconds) { usleep(milliseconds * 1000u); }

/* ---- the stand's outputs ---- */

static double slow_dac(void)
{
    static const double span[4] = { 20000, 8192, 500, 0 };
    int r = stand.sdac_range & 3;
    return ((stand.sdac_code - 32768) * span[r] / 65536.0) * SlowDacGain[r] + SlowDacOffset[r];
}

/* Fast DAC: the sine part (ac) and the DC level, band-limited output */
static double fast_dac(double t, int ac_only)
{
    double v = ac_only ? 0.0 : stand.fdac_level;
    if ((stand.fdac_mode & 1) && stand.fdac_points > 0) {
        double cycles = (t - stand.fdac_start) * stand.fdac_freq, fc = (stand.fdac_mode & 2) ? 1e6 : 1e5;
        int index = (int)((cycles - floor(cycles)) * stand.fdac_points) % stand.fdac_points;
        double table = (stand.memory[0][index] - 32768.0) / 32767.0;
        v += stand.fdac_amp * table / sqrt(1.0 + pow(stand.fdac_freq / fc, 2));
    }
    if (v < stand.fdac_low) v = stand.fdac_low;
    if (v > stand.fdac_high) v = stand.fdac_high;
    return v;
}

static double plus_line(double t, int ac_only)
{
    switch (stand.amodule & 3) {
    case 1: return ac_only ? 0.0 : slow_dac();
    case 2: return fast_dac(t, ac_only);
    default: return 0.0;
    }
}

static double minus_line(double t, int ac_only)
{
    switch ((stand.amodule >> 2) & 3) {
    case 1: return ac_only ? 0.0 : -slow_dac();
    case 3: return fast_dac(t, ac_only);
    default: return 0.0;
    }
}

static double channel_input(int channel, double t, int ac_only)
{
    double common;
    if (stand.external) return 0.0;
    common = ((stand.amodule >> 4) & 3) == 1 ? fast_dac(t, ac_only) : 0.0;
    return plus_line(t, ac_only) - minus_line(t, ac_only) + CommonModeLeak[channel] * common;
}

static double voltmeter_input(double t)
{
    switch (stand.uadc_source) {
    case 0: return stand.terminals == 1 ? plus_line(t, 0) : 0.0;
    case 1: return stand.terminals == 1 ? plus_line(t, 0) / 10.0 : 0.0;
    case 2: return fast_dac(t, 0);
    case 3: return slow_dac();
    case 4: return -slow_dac();
    default: return 0.0;
    }
}

/* ---- TE01 ---- */

int TE01ReadCoeffFromEEPROM(void *te01)
{
    int n;
    if (!te01) return ERR_ARGUMENT;
    AT(te01, uint8_t, 50) = (uint8_t)stand.revision;
    for (n = 0; n < 5; n++) {
        AT(te01, double, 92 + 8 * n) = 1.0 / VoltmeterGain[n];
        AT(te01, double, 132 + 8 * n) = -VoltmeterOffset[n] / VoltmeterGain[n];
    }
    for (n = 0; n < 4; n++) {
        AT(te01, double, 300 + 8 * n) = 1.0 / SlowDacGain[n];
        AT(te01, double, 332 + 8 * n) = -SlowDacOffset[n] / SlowDacGain[n];
    }
    return ERR_OK;
}

int TE01SetConfiguration(void *te01, uint16_t mask)
{
    if (!te01) return ERR_ARGUMENT;
    if (mask & 0x1000) {
        stand.sdac_range = AT(te01, int8_t, 38) & 3;
        stand.sdac_code = AT(te01, uint16_t, 39);
    }
    if (mask & 0x2000) stand.uadc_range = AT(te01, int8_t, 41);
    if (mask & 0x4000) {
        stand.fdac_mode = AT(te01, int8_t, 33);
        if (stand.revision != 0x17) stand.fdac_mode &= 1;
        stand.fdac_low = AT(te01, int16_t, 34);
        stand.fdac_high = AT(te01, int16_t, 36);
        stand.fdac_points = AT(te01, int16_t, 42);
        if (stand.fdac_points < 0 || stand.fdac_points > MEMORY_WORDS) stand.fdac_points = 0;
        stand.fdac_level = AT(te01, int16_t, 82);
        stand.fdac_freq = AT(te01, double, 84);
        stand.fdac_amp = AT(te01, double, 176);
        stand.fdac_start = stand_time();
    }
    if (mask & 0x8000) {
        stand.uadc_source = AT(te01, int8_t, 44);
        stand.amodule = AT(te01, uint8_t, 52);
        stand.terminals = AT(te01, uint8_t, 53);
        stand.external = AT(te01, uint8_t, 54);
    }
    return ERR_OK;
}

int TE01GetData(void *te01, uint32_t *data)
{
    static const double span[5] = { 24400, 12200, 500, 125, 31.25 };
    double s, code;
    if (!te01 || stand.uadc_range < 0 || stand.uadc_range > 4) return ERR_ARGUMENT;
    s = span[stand.uadc_range];
    code = floor((voltmeter_input(stand_time()) * VoltmeterGain[stand.uadc_range] + VoltmeterOffset[stand.uadc_range]
                  + 0.0005 * gauss() + s / 2) / s * 16777216.0 + 0.5);
    if (code < 0) code = 0;
    if (code > 16777215) code = 16777215;
    AT(te01, uint32_t, 70) = (uint32_t)code;
    if (data) *data = (uint32_t)code;
    return ERR_OK;
}

static uint16_t *memory_at(uint32_t address, uint32_t count)
{
    int eeprom = address >= EEPROM_BASE;
    if (eeprom) address -= EEPROM_BASE;
    if (address >= MEMORY_WORDS || count > MEMORY_WORDS - address) return NULL;
    return &stand.memory[eeprom][address];
}

/* flags: reserved, 0 */
int TE01WriteMemoryRandom(void *te01, uint32_t address, uint32_t count, const uint16_t *data, uint32_t flags)
{
    uint16_t *target = memory_at(address, count);
    (void)flags;
    if (!te01 || !data || !target) return ERR_ARGUMENT;
    memcpy(target, data, count * sizeof(uint16_t));
    return ERR_OK;
}

/* Both addresses as written by TE01WriteMemoryRandom */
int TE01LoadRAMFromEEPROM(void *te01, uint32_t eeprom_address, uint32_t ram_address, uint16_t count)
{
    uint16_t *source = memory_at(eeprom_address, count), *target = memory_at(ram_address, count);
    if (!te01 || !source || !target || eeprom_address < EEPROM_BASE || ram_address >= EEPROM_BASE)
        return ERR_ARGUMENT;
    memmove(target, source, count * sizeof(uint16_t));
    return ERR_OK;
}

/* ---- LTR22 ---- */

static Module *module_of(void *module)
{
    int handle = module ? AT(module, int, 0) : 0;
    if (handle < 1 || handle > SLOTS || !modules[handle].open) return NULL;
    return &modules[handle];
}

static void default_calibration(uint8_t *block)
{
    int c, f, r;
    for (c = 0; c < CHANNELS; c++)
        for (f = 0; f < 25; f++) {
            float *k = (float *)(block + c * 2400 + f * 96);
            memset(k, 0, 96);
            for (r = 0; r < 6; r++) { k[6 + r] = 1.0f; k[18 + r] = (float)(RangeMv[r] / 32768.0); }
        }
}

int LTR22_Open(void *module, uint32_t address, uint16_t port, const char *crate_serial, uint16_t slot)
{
    if (!module || slot < 1 || slot > SLOTS) return ERR_ARGUMENT;
    if (modules[slot].open) return ERR_ARGUMENT;
    if (!modules[slot].flash_ready) default_calibration(modules[slot].flash);
    modules[slot].flash_ready = 1;
    modules[slot].open = 1;
    modules[slot].running = modules[slot].armed = modules[slot].ac = 0;
    AT(module, int, 0) = slot;
    AT(module, uint32_t, 4) = address;
    AT(module, uint16_t, 8) = port;
    AT(module, uint16_t, 10) = slot;
    memset((uint8_t *)module + 12, 0, 16);
    if (crate_serial) strncpy((char *)module + 12, crate_serial, 15);
    snprintf((char *)module + 96, 24, "2Q%06d", 100 + slot);
    return ERR_OK;
}

int LTR22_Close(void *module)
{
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    m->open = 0;
    AT(module, int, 0) = 0;
    return ERR_OK;
}

int LTR22_GetCalibrovka(void *module)
{
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    memcpy((uint8_t *)module + CALIB_OFFSET, m->flash, CALIB_SIZE);
    return ERR_OK;
}

/* calibration: the data is the coefficient block; erase: the block is erased first */
int LTR22_WriteBroaching(void *module, const uint8_t *data, uint32_t size, uint8_t calibration, uint8_t erase)
{
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    if (!data || !calibration || size > CALIB_SIZE) return ERR_ARGUMENT;
    if (erase) memset(m->flash, 0xFF, CALIB_SIZE);
    memcpy(m->flash, data, size);
    return ERR_OK;
}

int LTR22_ReadAVRBroaching(void *module, uint8_t *data, uint32_t size, uint32_t address, uint32_t timeout)
{
    Module *m = module_of(module);
    (void)timeout;
    if (!m) return ERR_NOT_OPEN;
    if (!data || address > CALIB_SIZE || size > CALIB_SIZE - address) return ERR_FLASH;
    memcpy(data, m->flash + address, size);
    return ERR_OK;
}

int LTR22_SetFreq(void *module, uint8_t div3, uint8_t divisor)
{
    int i;
    double fs;
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    if (divisor < 1 || divisor > 15) return ERR_ARGUMENT;
    fs = 20000000.0 / (128.0 * divisor * (div3 ? 3 : 2));
    m->fs = fs;
    AT(module, uint8_t, 52) = divisor;
    AT(module, uint8_t, 53) = div3 ? 1 : 0;
    for (i = 0; i < 25; i++)
        if (FreqDiskr[i] == (int)fs) AT(module, int, 56) = i;
    return ERR_OK;
}

int LTR22_SetADCRange(void *module, uint8_t range, uint8_t channel)
{
    if (!module_of(module)) return ERR_NOT_OPEN;
    if (range > 5 || channel >= CHANNELS) return ERR_ARGUMENT;
    AT(module, uint8_t, 44 + channel) = range;
    return ERR_OK;
}

int LTR22_SetConfig(void *module)
{
    int c;
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    for (c = 0; c < CHANNELS; c++)
        if (AT(module, uint8_t, 44 + c) > 5) return ERR_ARGUMENT;
    m->ac = AT(module, uint8_t, 40) == 1;
    return ERR_OK;
}

int LTR22_SetSyncPriority(void *module, uint8_t master)
{
    if (!module_of(module)) return ERR_NOT_OPEN;
    AT(module, uint8_t, 48) = master ? 1 : 0;
    return ERR_OK;
}

int LTR22_StartADC(void *module, uint8_t wait_sync)
{
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    if (m->fs <= 0) return ERR_ARGUMENT;
    m->frame = 0;
    m->armed = wait_sync ? 1 : 0;
    m->running = !m->armed;
    m->t0 = stand_time();
    return ERR_OK;
}

/* The master starts every module of its crate that waits for the synchronisation */
int LTR22_SyncPhaze(void *module, uint32_t timeout)
{
    int s;
    double t0 = stand_time();
    (void)timeout;
    if (!module_of(module)) return ERR_NOT_OPEN;
    if (!AT(module, uint8_t, 48)) return ERR_ARGUMENT;
    for (s = 1; s <= SLOTS; s++)
        if (modules[s].open && modules[s].armed) {
            modules[s].armed = 0; modules[s].running = 1; modules[s].t0 = t0; modules[s].frame = 0;
        }
    return ERR_OK;
}

int LTR22_StopADC(void *module)
{
    Module *m = module_of(module);
    if (!m) return ERR_NOT_OPEN;
    m->running = m->armed = 0;
    return ERR_OK;
}

int LTR22_Recv(void *module, uint32_t *data, uint32_t *time_marks, uint32_t size, uint32_t timeout)
{
    Module *m = module_of(module);
    uint32_t i;
    int slot;
    (void)timeout;
    if (!m) return ERR_NOT_OPEN;
    if (!m->running) return ERR_TIMEOUT;
    slot = AT(module, int, 0);
    size -= size % CHANNELS;
    for (i = 0; i < size; i++) {
        int c = i % CHANNELS, range = AT(module, uint8_t, 44 + c) % 6;
        double delay = (DelayUs[c] + 0.7 * (slot - 1) * (c + 1)) * 1e-6;
        double t = m->t0 + (double)(m->frame + i / CHANNELS) / m->fs + delay;
        double u = channel_input(c, t, m->ac);
        double code = floor(u * 32768.0 / RangeMv[range] * (1.0 + GainError[c] * slot)
                            + OffsetCodes[c] * slot + NoiseCodes * gauss() + 0.5);
        if (code > 32767) code = 32767;
        if (code < -32768) code = -32768;
        data[i] = ((uint32_t)c << 16) | ((uint32_t)(int32_t)code & 0xFFFFu);
        if (time_marks) time_marks[i] = 0;
    }
    m->frame += size / CHANNELS;
    return (int)size;
}

int LTR22_ProcessData(void *module, const uint32_t *source, double *destination, uint32_t size,
                      uint8_t calibrate_main, uint8_t calibrate_extra, uint8_t *overflow)
{
    uint32_t i;
    if (!module_of(module)) return ERR_NOT_OPEN;
    if (overflow) memset(overflow, 0, CHANNELS);
    for (i = 0; i < size; i++) {
        int c = (source[i] >> 16) & 3, range = AT(module, uint8_t, 44 + c) % 6;
        int16_t code = (int16_t)(source[i] & 0xFFFFu);
        float *k = (float *)((uint8_t *)module + CALIB_OFFSET + c * 2400 + AT(module, int, 56) * 96);
        double v = code;
        if (overflow && (code == 32767 || code == -32768)) overflow[c] = 1;
        if (calibrate_main) v = v * k[6 + range] + k[range];
        if (calibrate_extra) v *= k[18 + range];
        destination[i] = v;
    }
    return ERR_OK;
}

int LTR22_GetADCData(void *module, double *data, uint32_t size, uint32_t timeout,
                     uint8_t calibrate_main, uint8_t calibrate_extra)
{
    uint32_t block[4096];
    uint32_t done = 0;
    int n;
    size -= size % CHANNELS;
    while (done < size) {
        uint32_t part = size - done > 4096 ? 4096 : size - done;
        n = LTR22_Recv(module, block, NULL, part, timeout);
        if (n < 0) return n;
        if (n == 0) return ERR_ARGUMENT;
        n = LTR22_ProcessData(module, block, data + done, (uint32_t)n, calibrate_main, calibrate_extra, NULL);
        if (n < 0) return n;
        done += part - part % CHANNELS;
    }
    return ERR_OK;
}
