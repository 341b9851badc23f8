/*
 * Stand-in for the Windows HID API (hid.dll, setupapi.dll, kernel32.dll, user32.dll) and for the
 * LED-driver evaluation board behind it, so that the program runs on Linux under Mono. It is not
 * the real API: it holds only the calls that the program's HID layer (Hid, DeviceManagement,
 * FileIO) makes, with the Windows structure layouts, and one simulated board.
 *
 * Two HID interfaces are listed: a device of another vendor, then the board (vendor 0x1057,
 * product 0x8910, 9-byte input and output reports). Settings, read at each call:
 *   CAT3649_BOARD_ABSENT=1   the board is unplugged: it is not listed.
 *   CAT3649_BOARD_LOG=FILE   each output report written is appended to FILE as one line of hex
 *                            bytes; to standard error when unset.
 *   CAT3649_BOARD_ALS=N      the ambient light sensor's 10-bit reading (0 when unset), sent in
 *                            bytes 4 (low) and 5 (high) of the report that answers 0x01/0x20.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
/* Handle values stay far from small file-descriptor numbers. */
#define FILE_HANDLE_BASE 0x100000
#define EVENT_HANDLE_BASE 0x200000
#define DEVICE_INFO_SET ((HANDLE)0x300000)
#define NOTIFICATION_HANDLE ((HANDLE)0x400000)
#define MAX_EVENTS 64
#define BOARD 1
#define REPORT_LENGTH 9
#define STATUS_PENDING 0x103
#define STATUS_CANCELLED 0xC0000120
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define HIDP_STATUS_SUCCESS 0x110000
#define DBT_DEVTYP_DEVICEINTERFACE 5

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { DWORD Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17], Counts[10];
} HIDP_CAPS;
typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uintptr_t Internal, InternalHigh; DWORD Offset, OffsetHigh; HANDLE hEvent; } OVERLAPPED;
typedef struct { DWORD dbcc_size, dbcc_devicetype, dbcc_reserved; GUID dbcc_classguid; } DEV_BROADCAST_DEVICEINTERFACE;

static const GUID hid_guid = {0x4D1E55B2, 0xF16F, 0x11CF, {0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}};

static const struct { const char *path; uint16_t vendor, product; } devices[] = {
    {"\\\\?\\hid#vid_1234&pid_5678#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}", 0x1234, 0x5678},
    {"\\\\?\\hid#vid_1057&pid_8910#7&2b3c4d5e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}", 0x1057, 0x8910},
};

static int opened;
static uint8_t input_report[REPORT_LENGTH];
static int input_report_ready;
static OVERLAPPED *pending_read;
static struct { int used, manual_reset, signaled; } events[MAX_EVENTS];

static int device_count(void)
{
    const char *absent = getenv("CAT3649_BOARD_ABSENT");
    return (absent && strcmp(absent, "1") == 0) ? BOARD : BOARD + 1;
}

/* The listed device that a handle from CreateFile refers to, or -1. */
static int device_of(HANDLE h)
{
    intptr_t v = (intptr_t)h - FILE_HANDLE_BASE;
    return (v > 0 && (v & 15) < device_count()) ? (int)(v & 15) : -1;
}

static int event_of(HANDLE h)
{
    intptr_t i = (intptr_t)h - EVENT_HANDLE_BASE;
    return (i >= 0 && i < MAX_EVENTS && events[i].used) ? (int)i : -1;
}

/* ---- kernel32.dll ---- */

HANDLE CreateFile(const char *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE template_file)
{
    for (int d = 0; name && d < device_count(); d++)
        if (strcasecmp(name, devices[d].path) == 0)
            return (HANDLE)(intptr_t)(FILE_HANDLE_BASE + 16 * ++opened + d);
    return INVALID_HANDLE_VALUE;
}

BOOL WriteFile(HANDLE h, const uint8_t *buffer, DWORD length, DWORD *written, OVERLAPPED *overlapped)
{
    const char *log_name = getenv("CAT3649_BOARD_LOG");
    const char *als = getenv("CAT3649_BOARD_ALS");
    FILE *log;
    int reading;

    if (device_of(h) != BOARD)
        return 0;
    log = log_name ? fopen(log_name, "a") : stderr;
    if (log) {
        for (DWORD i = 0; i < length; i++)
            fprintf(log, i ? " %02x" : "%02x", buffer[i]);
        fputc('\n', log);
        if (log != stderr)
            fclose(log);
    }
    /* Report 0x01, command 0x20: the board answers with the sensor reading. */
    if (length >= 2 && buffer[0] == 0x01 && buffer[1] == 0x20) {
        reading = (als ? atoi(als) : 0) & 0x3FF;
        memset(input_report, 0, sizeof input_report);
        input_report[0] = 0x01;
        input_report[1] = 0x20;
        input_report[4] = reading & 0xFF;
        input_report[5] = reading >> 8;
        input_report_ready = 1;
    }
    *written = length;
    return 1;
}

/* Overlapped read: it stays pending until the board has a report, then the event is signaled. */
BOOL ReadFile(HANDLE h, uint8_t *buffer, DWORD length, DWORD *read, OVERLAPPED *overlapped)
{
    int e;

    if (device_of(h) != BOARD || !overlapped)
        return 0;
    overlapped->Internal = STATUS_PENDING;
    overlapped->InternalHigh = 0;
    pending_read = overlapped;
    if (input_report_ready) {
        length = length < REPORT_LENGTH ? length : REPORT_LENGTH;
        memcpy(buffer, input_report, length);
        input_report_ready = 0;
        overlapped->Internal = 0;
        overlapped->InternalHigh = length;
        pending_read = NULL;
        if ((e = event_of(overlapped->hEvent)) >= 0)
            events[e].signaled = 1;
    }
    return 0;
}

BOOL GetOverlappedResult(HANDLE h, OVERLAPPED *overlapped, DWORD *transferred, BOOL wait)
{
    *transferred = (DWORD)overlapped->InternalHigh;
    return overlapped->Internal == 0;
}

BOOL CancelIo(HANDLE h)
{
    if (pending_read) {
        pending_read->Internal = STATUS_CANCELLED;
        pending_read = NULL;
    }
    return device_of(h) >= 0;
}

HANDLE CreateEvent(void *security, BOOL manual_reset, BOOL initial_state, const char *name)
{
    for (int i = 0; i < MAX_EVENTS; i++)
        if (!events[i].used) {
            events[i].used = 1;
            events[i].manual_reset = manual_reset;
            events[i].signaled = initial_state;
            return (HANDLE)(intptr_t)(EVENT_HANDLE_BASE + i);
        }
    return NULL;
}

DWORD WaitForSingleObject(HANDLE h, DWORD milliseconds)
{
    int e = event_of(h);

    if (e >= 0 && events[e].signaled) {
        if (!events[e].manual_reset)
            events[e].signaled = 0;
        return WAIT_OBJECT_0;
    }
    /* Nothing else runs in the board to signal it meanwhile. */
    usleep(milliseconds * 1000);
    return WAIT_TIMEOUT;
}

BOOL CloseHandle(HANDLE h)
{
    int e = event_of(h);

    if (e < 0)
        return 0;
    events[e].used = 0;
    return 1;
}

/* ---- hid.dll ---- */

void HidD_GetHidGuid(GUID *guid)
{
    *guid = hid_guid;
}

BOOL HidD_GetAttributes(HANDLE h, HIDD_ATTRIBUTES *attributes)
{
    int d = device_of(h);

    if (d < 0)
        return 0;
    attributes->Size = sizeof *attributes;
    attributes->VendorID = devices[d].vendor;
    attributes->ProductID = devices[d].product;
    attributes->VersionNumber = 0x0100;
    return 1;
}

BOOL HidD_GetPreparsedData(HANDLE h, void **preparsed)
{
    int d = device_of(h);

    if (d < 0)
        return 0;
    *preparsed = (void *)&devices[d];
    return 1;
}

int HidP_GetCaps(void *preparsed, HIDP_CAPS *caps)
{
    memset(caps, 0, sizeof *caps);
    caps->UsagePage = 0xFF00;
    caps->Usage = 0x0001;
    caps->InputReportByteLength = REPORT_LENGTH;
    caps->OutputReportByteLength = REPORT_LENGTH;
    return HIDP_STATUS_SUCCESS;
}

BOOL HidD_FreePreparsedData(void *preparsed)
{
    return 1;
}

BOOL HidD_FlushQueue(HANDLE h)
{
    if (device_of(h) == BOARD)
        input_report_ready = 0;
    return device_of(h) >= 0;
}

BOOL HidD_GetNumInputBuffers(HANDLE h, DWORD *buffers)
{
    *buffers = 32;
    return device_of(h) >= 0;
}

/* ---- setupapi.dll ---- */

HANDLE SetupDiGetClassDevs(const GUID *guid, const char *enumerator, HANDLE parent, DWORD flags)
{
    return DEVICE_INFO_SET;
}

BOOL SetupDiEnumDeviceInterfaces(HANDLE set, void *device_info, const GUID *guid, DWORD index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (memcmp(guid, &hid_guid, sizeof hid_guid) != 0 || index >= (DWORD)device_count())
        return 0;
    data->InterfaceClassGuid = hid_guid;
    data->Flags = 1;
    data->Reserved = index + 1;
    return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA: a DWORD cbSize, then the path. */
BOOL SetupDiGetDeviceInterfaceDetail(HANDLE set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, DWORD size, DWORD *required, void *device_info)
{
    const char *path = devices[data->Reserved - 1].path;
    DWORD needed = 4 + strlen(path) + 1;

    if (required)
        *required = needed;
    if (!detail || size < needed)
        return 0;
    memcpy(detail + 4, path, strlen(path) + 1);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(HANDLE set)
{
    return set == DEVICE_INFO_SET;
}

/* ---- user32.dll ---- */

HANDLE RegisterDeviceNotification(HANDLE recipient, DEV_BROADCAST_DEVICEINTERFACE *filter, DWORD flags)
{
    return filter->dbcc_devicetype == DBT_DEVTYP_DEVICEINTERFACE ? NOTIFICATION_HANDLE : NULL;
}

BOOL UnregisterDeviceNotification(HANDLE h)
{
    return h == NOTIFICATION_HANDLE;
}
