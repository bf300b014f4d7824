/*
 * Stand-in for the Windows display services the client calls (user32.dll, gdi32.dll, dxva2.dll
 * and mscms.dll): Mono loads this library in their place. The displays are read from a plain
 * text file that the environment variable WIN32_DISPLAYS_FILE names, one display a line:
 *
 *   adapter|monitor name|device id|device key|left,top,right,bottom|capability string|vcp values
 *
 * where vcp values are "code=value/maximum" pairs in hex, separated by spaces. Each display keeps
 * its gamma ramp, VCP values and associated colour profile here for as long as the process runs;
 * handles (HMONITOR, HDC, physical monitor) are the display's number, from 1, in the order first
 * seen.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DISPLAYS 16
#define MAX_VCP 64

typedef struct { int32_t left, top, right, bottom; } RECT;

typedef struct {
    int32_t cb;
    char DeviceName[32];
    char DeviceString[128];
    int32_t StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICE;

typedef struct {
    uint32_t cbSize;
    RECT rcMonitor;
    RECT rcWork;
    uint32_t dwFlags;
    char szDevice[32];
} MONITORINFOEX;

typedef struct {
    void *hPhysicalMonitor;
    uint16_t szPhysicalMonitorDescription[128];
} PHYSICAL_MONITOR;

typedef int (*MONITORENUMPROC)(void *hMonitor, void *hdc, RECT *rect, void *data);

typedef struct {
    char adapter[32], name[128], device_id[128], device_key[128];
    RECT bounds;
    char caps[1024];
    int vcp_count;
    uint8_t vcp_code[MAX_VCP];
    uint32_t vcp_value[MAX_VCP], vcp_max[MAX_VCP];
    uint16_t ramp[3 * 256];
    char profile[512];
    int attached; /* listed in the file when it was last read */
} DISPLAY;

static DISPLAY displays[MAX_DISPLAYS];
static int display_count;

static void copy_field(char *dest, size_t size, const char *src)
{
    strncpy(dest, src ? src : "", size - 1);
    dest[size - 1] = 0;
}

static DISPLAY *find(const char *adapter)
{
    for (int i = 0; i < display_count; i++)
        if (strcmp(displays[i].adapter, adapter) == 0)
            return &displays[i];
    return NULL;
}

/* Reads the displays file again: new displays start with the file's values and the identity
 * ramp; displays seen before keep theirs. */
static void load_displays(void)
{
    const char *path = getenv("WIN32_DISPLAYS_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[4096];
    for (int i = 0; i < display_count; i++)
        displays[i].attached = 0;
    if (!file)
        return;
    while (fgets(line, sizeof line, file)) {
        char *fields[7] = { 0 }, *rest = line;
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || line[0] == 0)
            continue;
        for (int f = 0; f < 7 && rest; f++) {
            fields[f] = rest;
            rest = strchr(rest, '|');
            if (rest)
                *rest++ = 0;
        }
        if (!fields[0])
            continue;
        DISPLAY *d = find(fields[0]);
        if (!d) {
            if (display_count == MAX_DISPLAYS)
                continue;
            d = &displays[display_count++];
            memset(d, 0, sizeof *d);
            copy_field(d->adapter, sizeof d->adapter, fields[0]);
            for (int i = 0; i < 256; i++)
                d->ramp[i] = d->ramp[256 + i] = d->ramp[512 + i] = (uint16_t)(i * 257);
            for (char *pair = fields[6] ? strtok(fields[6], " ") : NULL; pair && d->vcp_count < MAX_VCP; pair = strtok(NULL, " ")) {
                unsigned code, value, max;
                if (sscanf(pair, "%x=%u/%u", &code, &value, &max) == 3) {
                    d->vcp_code[d->vcp_count] = (uint8_t)code;
                    d->vcp_value[d->vcp_count] = value;
                    d->vcp_max[d->vcp_count++] = max;
                }
            }
        }
        copy_field(d->name, sizeof d->name, fields[1]);
        copy_field(d->device_id, sizeof d->device_id, fields[2]);
        copy_field(d->device_key, sizeof d->device_key, fields[3]);
        copy_field(d->caps, sizeof d->caps, fields[5]);
        if (fields[4])
            sscanf(fields[4], "%d,%d,%d,%d", &d->bounds.left, &d->bounds.top, &d->bounds.right, &d->bounds.bottom);
        d->attached = 1;
    }
    fclose(file);
}

/* The attached display with this handle. */
static DISPLAY *by_handle(void *handle)
{
    intptr_t n = (intptr_t)handle;
    return n >= 1 && n <= display_count && displays[n - 1].attached ? &displays[n - 1] : NULL;
}

static DISPLAY *attached(int index)
{
    for (int i = 0; i < display_count; i++)
        if (displays[i].attached && index-- == 0)
            return &displays[i];
    return NULL;
}

/* user32 */

int EnumDisplayDevices(const char *device, uint32_t index, DISPLAY_DEVICE *dd, uint32_t flags)
{
    DISPLAY *d;
    if (device == NULL) {
        if (index == 0)
            load_displays();
        if (!(d = attached((int)index)))
            return 0;
        copy_field(dd->DeviceName, sizeof dd->DeviceName, d->adapter);
        copy_field(dd->DeviceString, sizeof dd->DeviceString, "Stand-in Display Adapter");
        dd->StateFlags = 0x1 | (index == 0 ? 0x4 : 0);
        copy_field(dd->DeviceID, sizeof dd->DeviceID, "PCI\\VEN_0000&DEV_0000");
        copy_field(dd->DeviceKey, sizeof dd->DeviceKey, "");
        return 1;
    }
    if (index != 0 || !(d = find(device)) || !d->attached)
        return 0;
    snprintf(dd->DeviceName, sizeof dd->DeviceName, "%s\\Monitor0", d->adapter);
    copy_field(dd->DeviceString, sizeof dd->DeviceString, d->name);
    dd->StateFlags = 0x1 | 0x2;
    copy_field(dd->DeviceID, sizeof dd->DeviceID, d->device_id);
    copy_field(dd->DeviceKey, sizeof dd->DeviceKey, d->device_key);
    return 1;
}

int EnumDisplayMonitors(void *hdc, void *clip, MONITORENUMPROC callback, void *data)
{
    load_displays();
    for (int i = 0; i < display_count; i++) {
        RECT bounds = displays[i].bounds;
        if (displays[i].attached && !callback((void *)(intptr_t)(i + 1), NULL, &bounds, data))
            break;
    }
    return 1;
}

int GetMonitorInfo(void *hMonitor, MONITORINFOEX *info)
{
    DISPLAY *d = by_handle(hMonitor);
    if (!d || info->cbSize < sizeof *info)
        return 0;
    info->rcMonitor = info->rcWork = d->bounds;
    info->dwFlags = d == attached(0) ? 1 : 0;
    copy_field(info->szDevice, sizeof info->szDevice, d->adapter);
    return 1;
}

/* gdi32 */

void *CreateDC(const char *driver, const char *device, const char *output, void *init)
{
    DISPLAY *d = device ? find(device) : NULL;
    return d && d->attached ? (void *)(intptr_t)(d - displays + 1) : NULL;
}

int DeleteDC(void *hdc)
{
    return by_handle(hdc) != NULL;
}

int GetDeviceGammaRamp(void *hdc, uint16_t *ramp)
{
    DISPLAY *d = by_handle(hdc);
    if (!d)
        return 0;
    memcpy(ramp, d->ramp, sizeof d->ramp);
    return 1;
}

int SetDeviceGammaRamp(void *hdc, const uint16_t *ramp)
{
    DISPLAY *d = by_handle(hdc);
    if (!d)
        return 0;
    memcpy(d->ramp, ramp, sizeof d->ramp);
    return 1;
}

/* dxva2 */

int GetNumberOfPhysicalMonitorsFromHMONITOR(void *hMonitor, uint32_t *count)
{
    *count = by_handle(hMonitor) ? 1 : 0;
    return *count == 1;
}

int GetPhysicalMonitorsFromHMONITOR(void *hMonitor, uint32_t size, PHYSICAL_MONITOR *monitors)
{
    DISPLAY *d = by_handle(hMonitor);
    if (!d || size < 1)
        return 0;
    monitors[0].hPhysicalMonitor = hMonitor;
    memset(monitors[0].szPhysicalMonitorDescription, 0, sizeof monitors[0].szPhysicalMonitorDescription);
    for (int i = 0; i < 127 && d->name[i]; i++)
        monitors[0].szPhysicalMonitorDescription[i] = (unsigned char)d->name[i];
    return 1;
}

int GetCapabilitiesStringLength(void *monitor, uint32_t *length)
{
    DISPLAY *d = by_handle(monitor);
    if (!d || !d->caps[0])
        return 0;
    *length = (uint32_t)strlen(d->caps) + 1;
    return 1;
}

int CapabilitiesRequestAndCapabilitiesReply(void *monitor, char *caps, uint32_t length)
{
    DISPLAY *d = by_handle(monitor);
    if (!d || !d->caps[0] || length < strlen(d->caps) + 1)
        return 0;
    strcpy(caps, d->caps);
    return 1;
}

static int vcp_index(DISPLAY *d, uint8_t code)
{
    for (int i = 0; d && i < d->vcp_count; i++)
        if (d->vcp_code[i] == code)
            return i;
    return -1;
}

int GetVCPFeatureAndVCPFeatureReply(void *monitor, uint8_t code, uint32_t *type, uint32_t *value, uint32_t *max)
{
    DISPLAY *d = by_handle(monitor);
    int i = vcp_index(d, code);
    if (i < 0)
        return 0;
    if (type)
        *type = 1; /* MC_SET_PARAMETER */
    *value = d->vcp_value[i];
    *max = d->vcp_max[i];
    return 1;
}

int SetVCPFeature(void *monitor, uint8_t code, uint32_t value)
{
    DISPLAY *d = by_handle(monitor);
    int i = vcp_index(d, code);
    if (i < 0 || value > d->vcp_max[i])
        return 0;
    d->vcp_value[i] = value;
    return 1;
}

/* mscms: a profile must exist to be installed, and an installed one can be associated. */

static void narrow(char *dest, size_t size, const uint16_t *wide)
{
    size_t i = 0;
    for (; wide && wide[i] && i < size - 1; i++)
        dest[i] = (char)wide[i];
    dest[i] = 0;
}

int InstallColorProfile(const uint16_t *machine, const uint16_t *profile)
{
    char path[512];
    narrow(path, sizeof path, profile);
    FILE *file = fopen(path, "rb");
    if (!file)
        return 0;
    fclose(file);
    return 1;
}

int WcsAssociateColorProfileWithDevice(int scope, const uint16_t *profile, const uint16_t *device)
{
    char id[128];
    narrow(id, sizeof id, device);
    for (int i = 0; i < display_count; i++) {
        if (strcmp(displays[i].device_id, id) == 0) {
            narrow(displays[i].profile, sizeof displays[i].profile, profile);
            return 1;
        }
    }
    return 0;
}
