/*
 * STAND-IN: H264DecodeController.dll, the camera's native Windows H.264 decoder that the Recorded Video
 * Utility downloads from the camera and plays H.264 recordings with. The decoder is a renderer and is not
 * rebuilt: this library takes the calls of Logic/Mov/H264DecControl.cs as H264DecoderManager makes them,
 * reads the picture size from the SPS and hands a blank (mid-grey) Bgr24 picture of that size to the
 * callback for each picture it is asked for.
 *
 * Queue: PutData queues one NAL unit, one picture. StartDecodeIndex(start, length) starts a thread that
 * takes the queued pictures 0 .. length - 1 (the first queued being the key frame the caller starts from)
 * and hands those from index start on to the callback, one at a time; then the decode is stopped.
 *
 * 64-bit Windows (served by the camera stand-in, stubs/Camera/defaults/admin/tools):
 *   x86_64-w64-mingw32-gcc -shared -O2 -s -o H264DecodeController.dll H264DecodeController.c -static -lpthread
 * Linux (loaded by Mono in the tests, same name):
 *   gcc -shared -fPIC -O2 -o H264DecodeController.dll H264DecodeController.c -lpthread
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

/* DecodedImageInfo of the tool: buffer, size, width, height, decode time (ms). */
typedef struct
{
    unsigned char *imageBuffer;
    int imageSize;
    int width;
    int height;
    int decodeTime;
} DecodedImageInfo;

typedef void (*DecodedImageAndTimeCallback)(DecodedImageInfo imageInfo);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static pthread_t thread;
static int isThreadRunning;
static DecodedImageAndTimeCallback callback;
static int queueCapacity;        /* 0 until DecodeInit */
static int queueCount;           /* the NAL units queued and not taken yet (their bytes make no picture here) */
static unsigned char *sps, *pps;
static int spsSize;
static int width, height;
static int startIndex, decodeLength;
static int status;               /* 0 stopped, 1 decoding, -1 failed */
static int isPause, isStop;

/* Reads the bits of an RBSP (emulation prevention bytes left out). */
typedef struct
{
    const unsigned char *data;
    int size, byte, bit, zeros;
} BitReader;

static int ReadBit(BitReader *reader)
{
    if (reader->bit == 0)
    {
        if (reader->zeros >= 2 && reader->byte < reader->size && reader->data[reader->byte] == 3)
        {
            reader->byte++;
            reader->zeros = 0;
        }
        if (reader->byte >= reader->size)
        {
            return 0;
        }
        reader->zeros = reader->data[reader->byte] == 0 ? reader->zeros + 1 : 0;
    }
    int value = (reader->data[reader->byte] >> (7 - reader->bit)) & 1;
    if (++reader->bit == 8)
    {
        reader->bit = 0;
        reader->byte++;
    }
    return value;
}

static unsigned ReadBits(BitReader *reader, int count)
{
    unsigned value = 0;
    while (count-- > 0)
    {
        value = (value << 1) | ReadBit(reader);
    }
    return value;
}

static unsigned ReadUe(BitReader *reader)
{
    int zeros = 0;
    while (ReadBit(reader) == 0 && zeros < 32)
    {
        zeros++;
    }
    return ((1u << zeros) - 1) + ReadBits(reader, zeros);
}

static int ReadSe(BitReader *reader)
{
    unsigned value = ReadUe(reader);
    return (value & 1) ? (int)((value + 1) / 2) : -(int)(value / 2);
}

/* Reads the picture size from the SPS (NAL header included) into width and height. */
static void ParseSps(const unsigned char *data, int size)
{
    BitReader reader = { data, size, 1, 0, 0 };
    int profile = ReadBits(&reader, 8);
    int chromaFormat = 1;
    ReadBits(&reader, 16);
    ReadUe(&reader);
    if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83
        || profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134 || profile == 135)
    {
        chromaFormat = ReadUe(&reader);
        if (chromaFormat == 3)
        {
            ReadBit(&reader);
        }
        ReadUe(&reader);
        ReadUe(&reader);
        ReadBit(&reader);
        if (ReadBit(&reader))
        {
            for (int list = 0; list < (chromaFormat != 3 ? 8 : 12); list++)
            {
                if (ReadBit(&reader))
                {
                    int last = 8, next = 8;
                    for (int j = 0; j < (list < 6 ? 16 : 64) && next != 0; j++)
                    {
                        next = (last + ReadSe(&reader) + 256) % 256;
                        last = next == 0 ? last : next;
                    }
                }
            }
        }
    }
    ReadUe(&reader);
    int pocType = ReadUe(&reader);
    if (pocType == 0)
    {
        ReadUe(&reader);
    }
    else if (pocType == 1)
    {
        ReadBit(&reader);
        ReadSe(&reader);
        ReadSe(&reader);
        for (unsigned cycle = ReadUe(&reader); cycle > 0; cycle--)
        {
            ReadSe(&reader);
        }
    }
    ReadUe(&reader);
    ReadBit(&reader);
    int widthInMbs = ReadUe(&reader) + 1;
    int heightInMapUnits = ReadUe(&reader) + 1;
    int frameMbsOnly = ReadBit(&reader);
    if (!frameMbsOnly)
    {
        ReadBit(&reader);
    }
    ReadBit(&reader);
    int cropLeft = 0, cropRight = 0, cropTop = 0, cropBottom = 0;
    if (ReadBit(&reader))
    {
        cropLeft = ReadUe(&reader);
        cropRight = ReadUe(&reader);
        cropTop = ReadUe(&reader);
        cropBottom = ReadUe(&reader);
    }
    int cropUnitX = (chromaFormat == 1 || chromaFormat == 2) ? 2 : 1;
    int cropUnitY = (chromaFormat == 1 ? 2 : 1) * (2 - frameMbsOnly);
    width = widthInMbs * 16 - cropUnitX * (cropLeft + cropRight);
    height = (2 - frameMbsOnly) * heightInMapUnits * 16 - cropUnitY * (cropTop + cropBottom);
}

/* Takes the queued pictures and hands those from startIndex on to the callback. */
static void *DecodeThread(void *argument)
{
    DecodedImageInfo info = { malloc((size_t)width * height * 3), width * height * 3, width, height, 0 };
    pthread_mutex_lock(&lock);
    for (int index = 0; index < decodeLength && !isStop; )
    {
        if (isPause || queueCount == 0)
        {
            pthread_cond_wait(&changed, &lock);
            continue;
        }
        queueCount--;
        pthread_mutex_unlock(&lock);
        if (index >= startIndex)
        {
            clock_t begin = clock();
            memset(info.imageBuffer, 0x80, info.imageSize);
            info.decodeTime = (int)((clock() - begin) * 1000 / CLOCKS_PER_SEC);
            if (callback != NULL)
            {
                callback(info);
            }
        }
        index++;
        pthread_mutex_lock(&lock);
    }
    status = 0;
    pthread_mutex_unlock(&lock);
    free(info.imageBuffer);
    (void)argument;
    return NULL;
}

EXPORT void StopDecode(void)
{
    pthread_mutex_lock(&lock);
    isStop = 1;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    if (isThreadRunning)
    {
        pthread_join(thread, NULL);
        isThreadRunning = 0;
    }
    pthread_mutex_lock(&lock);
    isPause = 0;
    if (status == 1)
    {
        status = 0;
    }
    pthread_mutex_unlock(&lock);
}

EXPORT int LoadDecLib(void)
{
    return 1;
}

EXPORT void DecodeTerm(void)
{
    StopDecode();
    pthread_mutex_lock(&lock);
    queueCapacity = queueCount = 0;
    free(sps);
    free(pps);
    sps = pps = NULL;
    width = height = 0;
    pthread_mutex_unlock(&lock);
}

EXPORT void FreeDecLib(void)
{
    DecodeTerm();
}

EXPORT int DecodeInit(int queueSize)
{
    DecodeTerm();
    pthread_mutex_lock(&lock);
    queueCapacity = queueSize;
    status = 0;
    pthread_mutex_unlock(&lock);
    return queueSize > 0;
}

EXPORT void PutSPSPPSData_Rec(const unsigned char *buf, int size)
{
    int isSps = size > 0 && (buf[0] & 0x1F) == 7;
    unsigned char **target = isSps ? &sps : &pps;
    pthread_mutex_lock(&lock);
    free(*target);
    *target = malloc(size);
    memcpy(*target, buf, size);
    if (isSps)
    {
        spsSize = size;
    }
    pthread_mutex_unlock(&lock);
}

EXPORT void DecodeSPSPPS(void)
{
    pthread_mutex_lock(&lock);
    width = height = 0;
    if (sps != NULL && pps != NULL)
    {
        ParseSps(sps, spsSize);
    }
    pthread_mutex_unlock(&lock);
}

EXPORT void PutData(const unsigned char *buf, int index, int size)
{
    pthread_mutex_lock(&lock);
    if (queueCount < queueCapacity)
    {
        queueCount++;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
}

EXPORT int StartDecodeIndex(int startFrameIndex, int decodeFrameLength)
{
    StopDecode();
    pthread_mutex_lock(&lock);
    if (queueCapacity == 0 || width <= 0 || height <= 0)
    {
        status = -1;
        pthread_mutex_unlock(&lock);
        return 0;
    }
    startIndex = startFrameIndex;
    decodeLength = decodeFrameLength;
    isStop = 0;
    isThreadRunning = pthread_create(&thread, NULL, DecodeThread, NULL) == 0;
    status = isThreadRunning ? 1 : -1;
    pthread_mutex_unlock(&lock);
    return isThreadRunning;
}

EXPORT int IsPause(void)
{
    return isPause;
}

EXPORT int SetPause(int pause)
{
    pthread_mutex_lock(&lock);
    int isDecoding = status == 1;
    if (isDecoding)
    {
        isPause = pause;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return isDecoding;
}

EXPORT int GetDecodeStatus(void)
{
    return status;
}

EXPORT int GetReaderQueueSize(void)
{
    return queueCount;
}

EXPORT void SetDecodedImageAndTimeCallback(DecodedImageAndTimeCallback imageCallback)
{
    callback = imageCallback;
}
