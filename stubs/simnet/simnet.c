/*
 * Stand-in for the native SimNet / NMEA 2000 stack (DllSimNetTest.dll), which can't be had here.
 * It is not the real stack: it plays one node on a bus held in memory, with only the functions
 * that Welmelio.SimNet calls. The other devices on the bus are played through SimBusReceive and
 * SimBusEvent (declared for C# in SimBus.cs). All calls run on the caller's thread.
 */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <string.h>
#include <pthread.h>
#include <time.h>

#define NULLADDR 254
#define NUM_OF_ADDRESSES 254
#define OWN_PREFERRED_ADDRESS 35
#define DEV_ID_BYTES 8
#define MODEL_ID_CHARS 32
#define DEV_TAG_CHARS 7
#define NUM_OF_SENSOR_DATA_TYPES 19
#define NUM_OF_SELECTIONS 64
#define AUTO_SEARCH_MS_PER_TYPE 100

#define DT_S_COMPASS 0
#define DT_S_SPEED_WATER 1
#define DT_S_POSITION 2
#define DT_S_WIND_APP 3
#define DT_S_DEPTH 4
#define DT_S_TEMPERATURE 5
#define DT_S_ENVIRONMENT 6
#define DT_S_WIND_CALC 14
#define DT_S_DIST_LOG 15

#define SEL_MODE_NO_SOURCES 1
#define SEL_MODE_DEV_SELECTED 6
#define SEL_MODE_AUTO_SELECT 7

/* DataSourceselectionReset */
#define RESET_LOCAL 2
#define RESET_LOCAL_FROM_NET 3

/* EventFromNetId.GlobalReset */
#define EVENT_GLOBAL_RESET 54

#define PGN_ISO_ADDRESS_CLAIM 60928u
#define PGN_PRODUCT_INFORMATION 126996u
#define MODEL_ID_OFFSET 4
#define SINGLE_FRAME_BYTES 8
#define FAST_PACKET_BYTES 223
#define MULTI_PACKET_BYTES 1785

typedef struct
{
    uint32_t PGN;
    uint16_t size;
    uint8_t *pData;
    uint8_t priority;
    uint8_t DestAddr;
    uint8_t SourceAddr;
} NMEA_MSG_T;

typedef struct
{
    uint16_t uwEventId;
    uint8_t ubCtrlAddr;
    uint8_t ubCtrlInst;
    uint8_t ubDestAddr;
    uint8_t ubDestInst;
    uint8_t ubUserGroup;
} NET_EVENT_DATA_T;

#pragma pack(push, 1)
typedef struct
{
    uint8_t ubNetworkAddr;
    uint8_t ubMsgInstNum;
    uint8_t rgubDevId[DEV_ID_BYTES];
    char rgchDevTag[DEV_TAG_CHARS];
    char rgchProdName[23];
    char rgchSerialNum[6];
    char rgchSwVerNum[9];
} DEVICE_DATA_T;
#pragma pack(pop)

typedef void (*NmeaMsgCallback)(NMEA_MSG_T *msg);
typedef void (*AddressChangedCallback)(uint8_t address);
typedef void (*EventFromNetCallback)(NET_EVENT_DATA_T *eventInfo);

/* What the stack knows of the device at each address. */
typedef struct
{
    int claimed;
    uint8_t name[DEV_ID_BYTES];
    char modelId[MODEL_ID_CHARS + 1];
    uint32_t dataTypes; /* one bit for each sensor data type it has sent */
} KNOWN_DEVICE_T;

typedef struct
{
    int selected;
    uint8_t address;
    uint8_t instance;
} SELECTION_T;

static pthread_mutex_t stateLock = PTHREAD_MUTEX_INITIALIZER;
static KNOWN_DEVICE_T devices[NUM_OF_ADDRESSES];
static SELECTION_T selections[NUM_OF_SELECTIONS];
static uint8_t ownName[DEV_ID_BYTES];
static uint8_t ownAddress = NULLADDR;
static int autoSearching;
static int autoNextType;
static struct timespec autoStart;

static NmeaMsgCallback frameReceived, frameSent, singleFrameReceived, singleFrameSent;
static NmeaMsgCallback fastPacketReceived, fastPacketSent, multiPacketReceived, multiPacketSent;
static AddressChangedCallback addressChanged;
static EventFromNetCallback eventFromNet;

void SetFrameReceivedCallback(NmeaMsgCallback cb) { frameReceived = cb; }
void SetFrameSentCallback(NmeaMsgCallback cb) { frameSent = cb; }
void SetSingleFrameReceivedCallback(NmeaMsgCallback cb) { singleFrameReceived = cb; }
void SetSingleFrameSentCallback(NmeaMsgCallback cb) { singleFrameSent = cb; }
void SetFastPacketReceivedCallback(NmeaMsgCallback cb) { fastPacketReceived = cb; }
void SetFastPacketSentCallback(NmeaMsgCallback cb) { fastPacketSent = cb; }
void SetMultiPacketReceivedCallback(NmeaMsgCallback cb) { multiPacketReceived = cb; }
void SetMultiPacketSentCallback(NmeaMsgCallback cb) { multiPacketSent = cb; }
void SetAddressChangedCallback(AddressChangedCallback cb) { addressChanged = cb; }
void SetEventFromNetCallback(EventFromNetCallback cb) { eventFromNet = cb; }

static void Call(NmeaMsgCallback cb, NMEA_MSG_T *msg)
{
    if (cb != NULL)
    {
        cb(msg);
    }
}

/* The sensor data type a PGN shows, or -1. */
static int DataTypeOfPgn(uint32_t pgn, const uint8_t *data, uint16_t size)
{
    switch (pgn)
    {
    case 127250: return DT_S_COMPASS;
    case 128259: return DT_S_SPEED_WATER;
    case 129025:
    case 129029: return DT_S_POSITION;
    case 130306:
        if (size <= 5)
        {
            return -1;
        }
        return (data[5] & 0x07) == 2 ? DT_S_WIND_APP : DT_S_WIND_CALC;
    case 128267: return DT_S_DEPTH;
    case 130312:
    case 130316: return DT_S_TEMPERATURE;
    case 130310:
    case 130311: return DT_S_ENVIRONMENT;
    case 128275: return DT_S_DIST_LOG;
    default: return -1;
    }
}

static uint64_t NameValue(const uint8_t *name)
{
    uint64_t value = 0;
    for (int i = DEV_ID_BYTES - 1; i >= 0; i--)
    {
        value = (value << 8) | name[i];
    }
    return value;
}

static void SendOwnClaim(void)
{
    uint8_t name[DEV_ID_BYTES];
    memcpy(name, ownName, DEV_ID_BYTES);
    NMEA_MSG_T claim = { PGN_ISO_ADDRESS_CLAIM, DEV_ID_BYTES, name, 6, 255, ownAddress };
    Call(frameSent, &claim);
    Call(singleFrameSent, &claim);
}

static void ClearSelections(void)
{
    memset(selections, 0, sizeof(selections));
}

static long ElapsedMs(const struct timespec *since)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - since->tv_sec) * 1000L + (now.tv_nsec - since->tv_nsec) / 1000000L;
}

/* Works the automatic search forward to the clock: each type whose time is up gets the claimed
 * device with the lowest address that sends it. Called under the lock. */
static void AdvanceAutoSearch(void)
{
    if (!autoSearching)
    {
        return;
    }
    long due = ElapsedMs(&autoStart) / AUTO_SEARCH_MS_PER_TYPE;
    while (autoNextType < NUM_OF_SENSOR_DATA_TYPES && autoNextType < due)
    {
        for (int address = 0; address < NUM_OF_ADDRESSES; address++)
        {
            if (devices[address].claimed && (devices[address].dataTypes & (1u << autoNextType)))
            {
                selections[autoNextType].selected = 1;
                selections[autoNextType].address = (uint8_t)address;
                selections[autoNextType].instance = 0;
                break;
            }
        }
        autoNextType++;
    }
    if (autoNextType >= NUM_OF_SENSOR_DATA_TYPES)
    {
        autoSearching = 0;
    }
}

static void StartAutoSearch(void)
{
    autoSearching = 1;
    autoNextType = 0;
    clock_gettime(CLOCK_MONOTONIC, &autoStart);
}

void InitTasks(const uint8_t *name, const void *productInfo)
{
    (void)productInfo;
    pthread_mutex_lock(&stateLock);
    memset(devices, 0, sizeof(devices));
    ClearSelections();
    autoSearching = 0;
    memcpy(ownName, name, DEV_ID_BYTES);
    ownAddress = OWN_PREFERRED_ADDRESS;
    pthread_mutex_unlock(&stateLock);
    SendOwnClaim();
}

uint8_t ubGetSimNetAddress(void)
{
    return ownAddress;
}

uint8_t SendArbitraryFrame(NMEA_MSG_T *msg)
{
    return msg->size <= SINGLE_FRAME_BYTES;
}

uint8_t SendArbitraryFastPacket(NMEA_MSG_T *msg)
{
    return msg->size <= FAST_PACKET_BYTES;
}

uint8_t SendArbitraryMultiPacket(NMEA_MSG_T *msg)
{
    return msg->size <= MULTI_PACKET_BYTES;
}

uint8_t bSelectDevFromAddr(uint8_t dataType, uint8_t address, uint8_t instance)
{
    uint8_t done = 0;
    pthread_mutex_lock(&stateLock);
    if (dataType < NUM_OF_SELECTIONS && address < NUM_OF_ADDRESSES && devices[address].claimed)
    {
        selections[dataType].selected = 1;
        selections[dataType].address = address;
        selections[dataType].instance = instance;
        done = 1;
    }
    pthread_mutex_unlock(&stateLock);
    return done;
}

void GetSelDevInfo(DEVICE_DATA_T *info, uint8_t dataType)
{
    memset(info, 0, sizeof(*info));
    info->ubNetworkAddr = NULLADDR;
    pthread_mutex_lock(&stateLock);
    AdvanceAutoSearch();
    if (dataType < NUM_OF_SELECTIONS && selections[dataType].selected)
    {
        const KNOWN_DEVICE_T *device = &devices[selections[dataType].address];
        info->ubNetworkAddr = selections[dataType].address;
        info->ubMsgInstNum = selections[dataType].instance;
        memcpy(info->rgubDevId, device->name, DEV_ID_BYTES);
        strncpy(info->rgchDevTag, device->modelId, DEV_TAG_CHARS - 1);
    }
    pthread_mutex_unlock(&stateLock);
}

uint16_t uwGetDevSelMode(void)
{
    uint16_t mode = SEL_MODE_NO_SOURCES;
    pthread_mutex_lock(&stateLock);
    AdvanceAutoSearch();
    if (autoSearching)
    {
        mode = SEL_MODE_AUTO_SELECT;
    }
    else
    {
        for (int type = 0; type < NUM_OF_SELECTIONS; type++)
        {
            if (selections[type].selected)
            {
                mode = SEL_MODE_DEV_SELECTED;
            }
        }
    }
    pthread_mutex_unlock(&stateLock);
    return mode;
}

void InitAutoSearchAndSelect(uint8_t onlySources)
{
    (void)onlySources;
    pthread_mutex_lock(&stateLock);
    StartAutoSearch();
    pthread_mutex_unlock(&stateLock);
}

uint8_t ubGetActiveDataType(void)
{
    pthread_mutex_lock(&stateLock);
    AdvanceAutoSearch();
    uint8_t type = (uint8_t)autoNextType;
    pthread_mutex_unlock(&stateLock);
    return type;
}

void ResetParametersApp(int resetType)
{
    pthread_mutex_lock(&stateLock);
    ClearSelections();
    if (resetType == RESET_LOCAL || resetType == RESET_LOCAL_FROM_NET)
    {
        StartAutoSearch();
    }
    pthread_mutex_unlock(&stateLock);
}

/* Another device's address claim: it holds that address now; one that held it before under
 * another NAME is forgotten, and so is the address this NAME held before. */
static void LearnClaim(const uint8_t *name, uint8_t address)
{
    for (int other = 0; other < NUM_OF_ADDRESSES; other++)
    {
        if (devices[other].claimed && memcmp(devices[other].name, name, DEV_ID_BYTES) == 0)
        {
            devices[other].claimed = 0;
        }
    }
    if (!devices[address].claimed || memcmp(devices[address].name, name, DEV_ID_BYTES) != 0)
    {
        memset(&devices[address], 0, sizeof(devices[address]));
    }
    devices[address].claimed = 1;
    memcpy(devices[address].name, name, DEV_ID_BYTES);
}

/* The next address after the own one that no known device holds. Called under the lock. */
static uint8_t NextFreeAddress(void)
{
    uint8_t address = ownAddress;
    for (int tries = 0; tries < NUM_OF_ADDRESSES; tries++)
    {
        address = (uint8_t)((address + 1) % NUM_OF_ADDRESSES);
        if (!devices[address].claimed)
        {
            break;
        }
    }
    return address;
}

void SimBusReceive(NMEA_MSG_T *msg)
{
    int moved = 0;
    pthread_mutex_lock(&stateLock);
    if (msg->SourceAddr < NUM_OF_ADDRESSES)
    {
        KNOWN_DEVICE_T *device = &devices[msg->SourceAddr];
        if (msg->PGN == PGN_ISO_ADDRESS_CLAIM && msg->size >= DEV_ID_BYTES)
        {
            LearnClaim(msg->pData, msg->SourceAddr);
            if (msg->SourceAddr == ownAddress && NameValue(msg->pData) < NameValue(ownName))
            {
                ownAddress = NextFreeAddress();
                moved = 1;
            }
        }
        else if (msg->PGN == PGN_PRODUCT_INFORMATION && msg->size >= MODEL_ID_OFFSET + MODEL_ID_CHARS)
        {
            memcpy(device->modelId, msg->pData + MODEL_ID_OFFSET, MODEL_ID_CHARS);
            device->modelId[MODEL_ID_CHARS] = '\0';
        }
        else
        {
            int type = DataTypeOfPgn(msg->PGN, msg->pData, msg->size);
            if (type >= 0)
            {
                device->dataTypes |= 1u << type;
            }
        }
    }
    pthread_mutex_unlock(&stateLock);

    if (moved)
    {
        SendOwnClaim();
        if (addressChanged != NULL)
        {
            addressChanged(ownAddress);
        }
    }
    if (msg->size <= SINGLE_FRAME_BYTES)
    {
        Call(frameReceived, msg);
        Call(singleFrameReceived, msg);
    }
    else if (msg->size <= FAST_PACKET_BYTES)
    {
        Call(fastPacketReceived, msg);
    }
    else
    {
        Call(multiPacketReceived, msg);
    }
}

void SimBusEvent(uint16_t eventId)
{
    NET_EVENT_DATA_T eventInfo = { eventId, 0, 0, 0, 0, 0 };
    if (eventId == EVENT_GLOBAL_RESET)
    {
        pthread_mutex_lock(&stateLock);
        ClearSelections();
        pthread_mutex_unlock(&stateLock);
    }
    if (eventFromNet != NULL)
    {
        eventFromNet(&eventInfo);
    }
}
