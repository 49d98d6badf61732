/*
 * Stand-in for the Windows HID API (hid.dll, setupapi.dll, kernel32.dll, user32.dll) and for the
 * devices attached, so that Admitto_Config runs under Mono on a machine without Windows or USB device.
 * It exports, under the names the program's declarations call, each function they use.
 * The devices are read from the file named by HIDSTUB_DEVICES, one a line:
 *   <device path> <vendor ID hex> <product ID hex> <input report length> <output report length> [keyboard]
 * HidD_SetOutputReport appends each report, in hex, to the file named by HIDSTUB_LOG; CloseHandle,
 * RegisterDeviceNotificationW and UnregisterDeviceNotification add a line there too.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define INVALID_HANDLE_VALUE (-1)
#define MAX_DEVICES 64
#define MAX_HANDLES 256
#define MAX_NOTIFICATIONS 64

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t Counts[10];
} HIDP_CAPS;

typedef struct { char path[512]; unsigned vendor, product, input_length, output_length; int keyboard; } device;
typedef struct { int open; unsigned access; unsigned input_buffers; device dev; } handle;

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
static device devices[MAX_DEVICES];
static int device_count;
static handle handles[MAX_HANDLES];  /* the handle is the index, from 1 on */
static int notifications[MAX_NOTIFICATIONS];  /* the notification handle is the index, from 1 on */

static void load_devices(void)
{
    const char *name = getenv("HIDSTUB_DEVICES");
    FILE *file = name ? fopen(name, "r") : NULL;
    char line[1024], word[16];
    device_count = 0;
    if (!file)
        return;
    while (device_count < MAX_DEVICES && fgets(line, sizeof line, file)) {
        device *d = &devices[device_count];
        word[0] = 0;
        if (sscanf(line, "%511s %x %x %u %u %15s", d->path, &d->vendor, &d->product, &d->input_length, &d->output_length, word) >= 5) {
            d->keyboard = strcmp(word, "keyboard") == 0;
            device_count++;
        }
    }
    fclose(file);
}

static void log_line(const char *format, ...)
{
    const char *name = getenv("HIDSTUB_LOG");
    FILE *file = name ? fopen(name, "a") : NULL;
    va_list args;
    if (!file)
        return;
    va_start(args, format);
    vfprintf(file, format, args);
    va_end(args);
    fputc('\n', file);
    fclose(file);
}

static handle *open_handle(intptr_t h)
{
    return h > 0 && h < MAX_HANDLES && handles[h].open ? &handles[h] : NULL;
}

/* hid.dll */

void HidD_GetHidGuid(GUID *guid) { *guid = hid_guid; }

unsigned char HidD_GetAttributes(intptr_t h, HIDD_ATTRIBUTES *attributes)
{
    handle *p = open_handle(h);
    if (!p)
        return 0;
    attributes->VendorID = (uint16_t)p->dev.vendor;
    attributes->ProductID = (uint16_t)p->dev.product;
    attributes->VersionNumber = 0x100;
    return 1;
}

unsigned char HidD_GetPreparsedData(intptr_t h, device **preparsed)
{
    handle *p = open_handle(h);
    if (!p)
        return 0;
    *preparsed = malloc(sizeof(device));
    **preparsed = p->dev;
    return 1;
}

unsigned char HidD_FreePreparsedData(device *preparsed)
{
    free(preparsed);
    return 1;
}

int32_t HidP_GetCaps(const device *preparsed, HIDP_CAPS *caps)
{
    memset(caps, 0, sizeof *caps);
    /* generic desktop keyboard, else a vendor-defined collection */
    caps->UsagePage = preparsed->keyboard ? 0x01 : 0xFF00;
    caps->Usage = preparsed->keyboard ? 0x06 : 0x01;
    caps->InputReportByteLength = (uint16_t)preparsed->input_length;
    caps->OutputReportByteLength = (uint16_t)preparsed->output_length;
    return 0x110000; /* HIDP_STATUS_SUCCESS */
}

unsigned char HidD_FlushQueue(intptr_t h) { return open_handle(h) != NULL; }

unsigned char HidD_GetNumInputBuffers(intptr_t h, uint32_t *count)
{
    handle *p = open_handle(h);
    if (!p)
        return 0;
    *count = p->input_buffers;
    return 1;
}

unsigned char HidD_SetNumInputBuffers(intptr_t h, uint32_t count)
{
    handle *p = open_handle(h);
    if (!p || count < 2 || count > 512)
        return 0;
    p->input_buffers = count;
    return 1;
}

unsigned char HidD_SetOutputReport(intptr_t h, const unsigned char *report, uint32_t length)
{
    handle *p = open_handle(h);
    char text[3 * 256 + 1] = "", *end = text;
    if (!p || !(p->access & GENERIC_WRITE) || length == 0 || length > 256)
        return 0;
    for (uint32_t i = 0; i < length; i++)
        end += sprintf(end, i ? " %02X" : "%02X", report[i]);
    log_line("%s", text);
    return 1;
}

/* setupapi.dll: the device information set lists the devices of HIDSTUB_DEVICES */

void *SetupDiGetClassDevsA(const GUID *guid, const char *enumerator, void *parent, uint32_t flags)
{
    (void)guid; (void)enumerator; (void)parent; (void)flags;
    load_devices();
    return devices;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
    (void)set; (void)info;
    if (memcmp(guid, &hid_guid, sizeof hid_guid) != 0 || index >= (uint32_t)device_count)
        return 0;
    data->InterfaceClassGuid = *guid;
    data->Reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetailA(void *set, SP_DEVICE_INTERFACE_DATA *data, char *detail, uint32_t size, uint32_t *required, void *info)
{
    const char *path = devices[data->Reserved].path;
    uint32_t needed = 4 + (uint32_t)strlen(path) + 1;
    (void)set; (void)info;
    if (required)
        *required = needed;
    if (!detail || size < needed)
        return 0;
    strcpy(detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set) { (void)set; return 1; }

/* kernel32.dll */

intptr_t CreateFileA(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    (void)share; (void)security; (void)disposition; (void)flags; (void)template_file;
    load_devices();
    for (int i = 0; name && i < device_count; i++) {
        if (strcasecmp(name, devices[i].path) != 0)
            continue;
        if (devices[i].keyboard && (access & GENERIC_READ))
            return INVALID_HANDLE_VALUE; /* Windows holds system keyboards exclusively */
        for (int h = 1; h < MAX_HANDLES; h++) {
            if (!handles[h].open) {
                handles[h] = (handle){ 1, access, 32, devices[i] };
                return h;
            }
        }
    }
    return INVALID_HANDLE_VALUE;
}

int CloseHandle(intptr_t h)
{
    handle *p = open_handle(h);
    if (!p)
        return 0;
    p->open = 0;
    log_line("CloseHandle %d", (int)h);
    return 1;
}

/* user32.dll */

void *RegisterDeviceNotificationW(void *recipient, const void *filter, uint32_t flags)
{
    (void)filter; (void)flags;
    for (int n = 1; recipient && n < MAX_NOTIFICATIONS; n++) {
        if (!notifications[n]) {
            notifications[n] = 1;
            log_line("RegisterDeviceNotification %d", n);
            return (void *)(intptr_t)n;
        }
    }
    return NULL;
}

int UnregisterDeviceNotification(void *notification)
{
    intptr_t n = (intptr_t)notification;
    if (n <= 0 || n >= MAX_NOTIFICATIONS || !notifications[n])
        return 0;
    notifications[n] = 0;
    log_line("UnregisterDeviceNotification %d", (int)n);
    return 1;
}
