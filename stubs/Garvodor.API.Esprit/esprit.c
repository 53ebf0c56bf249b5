/* Stand-in for the vendor's native Esprit library (Garvodor.API.Esprit64/86.dll) and the spectrometer and microscope behind it: one simulated instrument per process. */
#include <math.h>
#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

enum
{
    SUCCESS = 0, SPECTRUM_BUFFER_EMPTY = -3, UNKNOWN_VALUE_NAME = -8, WRONG_VALUE_TYPE = -9,
    RESULT_BUFFER_INSUFFICIENT = -11, INVALID_LOGIN = -28, WRONG_PARAMETER = -101,
    FILE_ERROR = -102, INVALID_CONNECTION = -103, ALREADY_RUNNING = -201
};

#define CHANNELS 4096
#define MAX_CONNECTIONS 64
#define SPECTRUM_BUFFERS 8
#define FIELD_WIDTH_MM 0.25
#define HIGH_VOLTAGE_KV 20.0
#define WORKING_DISTANCE_MM 10.0
#define COUNT_RATE 20000.0 /* counts per second of live time */

#pragma pack(push, 1)
typedef struct
{
    int32_t Magnification;
    double PixelSizeX, PixelSizeY, HighVoltage, WorkingDistance;
} ImageInfo;

typedef struct
{
    char Identifier[25];
    int32_t Version, Size;
    double DateTime;
    int32_t ChannelCount, ChannelOffset;
    double CalibrationAbs, CalibrationLin, SigmaAbs, SigmaLin;
    int32_t RealTime, LifeTime;
    int32_t buffer[CHANNELS];
} XRaySpectrum;

typedef struct
{
    int32_t Y, XStart, XCount;
} XRayCoordinate;
#pragma pack(pop)

typedef struct
{
    const char *name;
    char value[64];
} Parameter;

static Parameter parameters[] = {
    { "Type", "XFlash 6|30" }, { "MaxEnergy", "20" }, { "PulseThroughput", "130000" }, { "EnergyPerChannel", "5" }
};
#define PARAMETER_COUNT (int)(sizeof(parameters) / sizeof(parameters[0]))

static bool connections[MAX_CONNECTIONS];
static uint32_t nextConnectionId = 1;

static int imageWidth = 512, imageHeight = 384, imageAverage = 10;
static bool channel1Enabled = true, channel2Enabled = false;
static int beamX = 256, beamY = 192;

static struct
{
    bool started, stopped, lifeTime;
    double startMs, stopMs, durationMs;
    int beamX, beamY;
} measurement;

static XRaySpectrum spectrumBuffers[SPECTRUM_BUFFERS];
static bool spectrumBufferFilled[SPECTRUM_BUFFERS];

static XRaySpectrum *pointListSpectra;
static int pointListCount;

static struct
{
    bool collected, running;
    int width, height, pixelTime, realTime;
    double startMs, collectedMs;
} hyperMap;

static double nowMs(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000.0 + now.tv_nsec / 1e6;
}

static bool isOpen(uint32_t connectionId)
{
    return connectionId > 0 && connectionId < MAX_CONNECTIONS && connections[connectionId];
}

static Parameter *findParameter(const char *name)
{
    for (int i = 0; i < PARAMETER_COUNT; i++)
        if (name && strcasecmp(parameters[i].name, name) == 0)
            return &parameters[i];
    return NULL;
}

static double parameterValue(const char *name)
{
    return atof(findParameter(name)->value);
}

#define CHECK_CONNECTION(id) if (!isOpen(id)) return INVALID_CONNECTION
#define CHECK_SPU(spu) if ((spu) != 1) return WRONG_PARAMETER

/* Element fractions of the specimen at a pixel: Si matrix with Fe and Cu rich zones. */
static void composition(double x, double y, double *si, double *fe, double *cu)
{
    double a = (1 + sin(x / 20.0)) / 2, b = (1 + cos(y / 25.0)) / 2;
    *fe = a / 2;
    *cu = b / 2;
    *si = (2 - a - b) / 2;
}

/* Adds the counts of liveSeconds measured on average over a rectangle of pixels of the specimen. */
static void addCounts(double *counts, int x, int y, int width, int height, double liveSeconds)
{
    static const struct { double energy, weight; int element; } lines[] = {
        { 1.740, 1.0, 0 }, { 1.836, 0.03, 0 },                    /* Si Ka, Kb */
        { 6.404, 1.0, 1 }, { 7.058, 0.13, 1 }, { 0.705, 0.2, 1 }, /* Fe Ka, Kb, La */
        { 8.048, 1.0, 2 }, { 8.905, 0.13, 2 }, { 0.930, 0.2, 2 }  /* Cu Ka, Kb, La */
    };
    double fractions[3] = { 0, 0, 0 }, si, fe, cu, pixels = (double)width * height;
    for (int row = y; row < y + height; row++)
        for (int column = x; column < x + width; column++)
        {
            composition(column, row, &si, &fe, &cu);
            fractions[0] += si / pixels;
            fractions[1] += fe / pixels;
            fractions[2] += cu / pixels;
        }
    double kevPerChannel = parameterValue("EnergyPerChannel") / 1000.0;
    for (int c = 1; c < CHANNELS; c++)
    {
        double energy = c * kevPerChannel, value = 0;
        if (energy > 0.2 && energy < HIGH_VOLTAGE_KV) /* bremsstrahlung background */
            value += 0.01 * (HIGH_VOLTAGE_KV - energy) / energy * kevPerChannel;
        for (size_t l = 0; l < sizeof(lines) / sizeof(lines[0]); l++)
        {
            double sigma = sqrt(0.0008 + 0.0004 * lines[l].energy), d = (energy - lines[l].energy) / sigma;
            value += fractions[lines[l].element] * lines[l].weight * exp(-d * d / 2) * kevPerChannel / (sigma * 2.5066);
        }
        counts[c] += value * COUNT_RATE * liveSeconds;
    }
}

/* Measures a spectrum over a rectangle of pixels for realMs, of which 90% is live time. */
static void measure(XRaySpectrum *spectrum, int x, int y, int width, int height, double realMs)
{
    double counts[CHANNELS] = { 0 }, liveMs = realMs * 0.9;
    addCounts(counts, x, y, width, height, liveMs / 1000.0);
    memset(spectrum, 0, sizeof(*spectrum));
    strcpy(spectrum->Identifier, "Esprit stand-in");
    spectrum->Version = 1;
    spectrum->Size = (int32_t)offsetof(XRaySpectrum, buffer);
    spectrum->DateTime = time(NULL) / 86400.0 + 25569.0; /* OLE date */
    spectrum->ChannelCount = CHANNELS;
    spectrum->CalibrationLin = parameterValue("EnergyPerChannel") / 1000.0;
    spectrum->SigmaAbs = 0.0008;
    spectrum->SigmaLin = 0.0004;
    spectrum->RealTime = (int32_t)realMs;
    spectrum->LifeTime = (int32_t)liveMs;
    for (int c = 0; c < CHANNELS; c++)
        spectrum->buffer[c] = (int32_t)lround(counts[c]);
}

static int copySpectrum(XRaySpectrum *target, const XRaySpectrum *source, int bufferSize)
{
    if (bufferSize < (int)sizeof(XRaySpectrum))
        return RESULT_BUFFER_INSUFFICIENT;
    *target = *source;
    return SUCCESS;
}

int QueryServers(char *serverName, int bufferSize)
{
    const char *name = "Esprit stand-in";
    if (serverName && bufferSize > (int)strlen(name))
        strcpy(serverName, name);
    return 1;
}

int OpenClient(const char *server, const char *username, const char *password, bool startNew, bool showGui, uint32_t *connectionId)
{
    if (!username || !*username)
        return INVALID_LOGIN;
    for (uint32_t id = 1; !startNew && id < nextConnectionId; id++)
        if (connections[id])
        {
            *connectionId = id;
            return ALREADY_RUNNING;
        }
    if (nextConnectionId >= MAX_CONNECTIONS)
        return INVALID_CONNECTION;
    *connectionId = nextConnectionId++;
    connections[*connectionId] = true;
    return SUCCESS;
}

int CloseClient(uint32_t connectionId)
{
    CHECK_CONNECTION(connectionId);
    connections[connectionId] = false;
    return SUCCESS;
}

int ImageGetConfiguration(uint32_t connectionId, int *width, int *height, int *average, bool *channel1, bool *channel2)
{
    CHECK_CONNECTION(connectionId);
    *width = imageWidth;
    *height = imageHeight;
    *average = imageAverage;
    *channel1 = channel1Enabled;
    *channel2 = channel2Enabled;
    return SUCCESS;
}

int ImageSetConfiguration(uint32_t connectionId, int width, int height, int average, bool channel1, bool channel2)
{
    CHECK_CONNECTION(connectionId);
    if (width < 0 || height < 0 || average < 0)
        return WRONG_PARAMETER;
    imageWidth = width;
    imageHeight = height;
    imageAverage = average;
    channel1Enabled = channel1;
    channel2Enabled = channel2;
    return SUCCESS;
}

static void put32(unsigned char *at, uint32_t value)
{
    for (int i = 0; i < 4; i++)
        at[i] = (unsigned char)(value >> (8 * i));
}

/* Writes an 8-bit grayscale BMP: channel 1 shows material contrast, channel 2 its edges; the beam is a cross. */
int ImageAquireImage(uint32_t connectionId, int channel, bool showProgress, unsigned char *buffer, int *bufferSize, ImageInfo *imageInfo)
{
    CHECK_CONNECTION(connectionId);
    if (!((channel == 1 && channel1Enabled) || (channel == 2 && channel2Enabled)) || imageWidth <= 0 || imageHeight <= 0)
        return WRONG_PARAMETER;
    int stride = (imageWidth + 3) & ~3, dataOffset = 14 + 40 + 1024, fileSize = dataOffset + stride * imageHeight;
    if (*bufferSize < fileSize)
        return RESULT_BUFFER_INSUFFICIENT;

    memset(buffer, 0, fileSize);
    buffer[0] = 'B';
    buffer[1] = 'M';
    put32(buffer + 2, fileSize);
    put32(buffer + 10, dataOffset);
    put32(buffer + 14, 40);
    put32(buffer + 18, imageWidth);
    put32(buffer + 22, imageHeight);
    buffer[26] = 1;  /* planes */
    buffer[28] = 8;  /* bits per pixel */
    put32(buffer + 34, stride * imageHeight);
    put32(buffer + 46, 256);
    for (int i = 0; i < 256; i++)
        buffer[54 + 4 * i] = buffer[55 + 4 * i] = buffer[56 + 4 * i] = (unsigned char)i;

    for (int y = 0; y < imageHeight; y++)
        for (int x = 0; x < imageWidth; x++)
        {
            double si, fe, cu, siNext, feNext, cuNext, value;
            composition(x, y, &si, &fe, &cu);
            value = 40 + 200 * (0.2 * si + 0.6 * fe + cu);
            if (channel == 2)
            {
                composition(x + 1, y + 1, &siNext, &feNext, &cuNext);
                value = 20 + 4000 * fabs(0.6 * (feNext - fe) + (cuNext - cu) + 0.2 * (siNext - si));
            }
            if ((x == beamX && abs(y - beamY) <= 3) || (y == beamY && abs(x - beamX) <= 3))
                value = 255;
            buffer[dataOffset + (imageHeight - 1 - y) * stride + x] = (unsigned char)fmin(255, value);
        }

    *bufferSize = fileSize;
    imageInfo->Magnification = (int32_t)(100.0 / FIELD_WIDTH_MM);
    imageInfo->PixelSizeX = imageInfo->PixelSizeY = FIELD_WIDTH_MM / imageWidth;
    imageInfo->HighVoltage = HIGH_VOLTAGE_KV;
    imageInfo->WorkingDistance = WORKING_DISTANCE_MM;
    return SUCCESS;
}

int ImageSetPoint(uint32_t connectionId, int x, int y)
{
    CHECK_CONNECTION(connectionId);
    if (x < 0 || y < 0 || x >= imageWidth || y >= imageHeight)
        return WRONG_PARAMETER;
    beamX = x;
    beamY = y;
    return SUCCESS;
}

/* The detector's dead time: live time is 90% of real time. */
static int startMeasurement(uint32_t connectionId, int spu, int milliseconds, bool lifeTime)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    if (milliseconds <= 0)
        return WRONG_PARAMETER;
    measurement.started = true;
    measurement.stopped = false;
    measurement.lifeTime = lifeTime;
    measurement.startMs = nowMs();
    measurement.durationMs = lifeTime ? milliseconds / 0.9 : milliseconds;
    measurement.beamX = beamX;
    measurement.beamY = beamY;
    return SUCCESS;
}

int StartSpectrumLifeTimeMeasurement(uint32_t connectionId, int spu, int lifeTime)
{
    return startMeasurement(connectionId, spu, lifeTime, true);
}

int StartSpectrumMeasurement(uint32_t connectionId, int spu, int realTime)
{
    return startMeasurement(connectionId, spu, realTime, false);
}

static double measuredMs(void)
{
    double end = measurement.stopped ? measurement.stopMs : nowMs();
    return fmin(end - measurement.startMs, measurement.durationMs);
}

int GetSpectrumMeasureState(uint32_t connectionId, int spu, bool *running, double *state, double *pulseRate)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    double si, fe, cu, measured = measurement.started ? measuredMs() : 0;
    *running = measurement.started && !measurement.stopped && measured < measurement.durationMs;
    *state = measurement.started ? 100.0 * measured / measurement.durationMs : 0;
    composition(measurement.beamX, measurement.beamY, &si, &fe, &cu);
    *pulseRate = *running ? COUNT_RATE * (0.9 + 0.2 * cu) : 0;
    return SUCCESS;
}

int StopSpectrumMeasurement(uint32_t connectionId, int spu)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    if (measurement.started && !measurement.stopped)
    {
        measurement.stopMs = fmin(nowMs(), measurement.startMs + measurement.durationMs);
        measurement.stopped = true;
    }
    return SUCCESS;
}

int ReadSpectrum(uint32_t connectionId, int spu)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    if (!measurement.started)
        return SPECTRUM_BUFFER_EMPTY;
    measure(&spectrumBuffers[spu], measurement.beamX, measurement.beamY, 1, 1, measuredMs());
    spectrumBufferFilled[spu] = true;
    return SUCCESS;
}

int GetSpectrum(uint32_t connectionId, int index, XRaySpectrum *spectrum, int bufferSize)
{
    CHECK_CONNECTION(connectionId);
    if (index < 0 || index >= SPECTRUM_BUFFERS)
        return WRONG_PARAMETER;
    if (!spectrumBufferFilled[index])
        return SPECTRUM_BUFFER_EMPTY;
    return copySpectrum(spectrum, &spectrumBuffers[index], bufferSize);
}

int StartPointListMeasurement(uint32_t connectionId, int spu, int segmentCount, const XRayCoordinate *segments, int collectionTimeMilliseconds)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    if (segmentCount <= 0 || collectionTimeMilliseconds <= 0)
        return WRONG_PARAMETER;
    for (int i = 0; i < segmentCount; i++)
        if (segments[i].XCount <= 0 || segments[i].XStart < 0 || segments[i].Y < 0
            || segments[i].XStart + segments[i].XCount > imageWidth || segments[i].Y >= imageHeight)
            return WRONG_PARAMETER;

    free(pointListSpectra);
    pointListSpectra = calloc(segmentCount, sizeof(XRaySpectrum));
    pointListCount = segmentCount;
    for (int i = 0; i < segmentCount; i++)
        measure(&pointListSpectra[i], segments[i].XStart, segments[i].Y, segments[i].XCount, 1, collectionTimeMilliseconds);
    return SUCCESS;
}

int GetPointListSpectrum(uint32_t connectionId, int index, XRaySpectrum *spectrum, int bufferSize)
{
    CHECK_CONNECTION(connectionId);
    if (index < 0 || index >= pointListCount)
        return WRONG_PARAMETER;
    return copySpectrum(spectrum, &pointListSpectra[index], bufferSize);
}

/* Answers "GET name" with the parameter's value, and "SET name value" by changing it. */
int SendRCLCommand(uint32_t connectionId, int spu, const char *command, char *answer, int answerSize)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    char verb[8] = "", name[64] = "";
    int valueAt = 0;
    if (!command || sscanf(command, "%7s %63s %n", verb, name, &valueAt) < 2)
        return WRONG_PARAMETER;
    bool set = strcasecmp(verb, "SET") == 0;
    if (!set && strcasecmp(verb, "GET") != 0)
        return WRONG_PARAMETER;
    Parameter *parameter = findParameter(name);
    if (!parameter)
        return UNKNOWN_VALUE_NAME;
    if (set)
    {
        if (valueAt == 0 || !command[valueAt] || strlen(command + valueAt) >= sizeof(parameter->value))
            return WRONG_PARAMETER;
        strcpy(parameter->value, command + valueAt);
    }
    if ((int)strlen(parameter->value) >= answerSize)
        return RESULT_BUFFER_INSUFFICIENT;
    strcpy(answer, parameter->value);
    return SUCCESS;
}

int GetSpectrometerConfiguration(uint32_t connectionId, int spu, uint32_t *maxEnergy, uint32_t *pulseThroughput)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    *maxEnergy = (uint32_t)parameterValue("MaxEnergy");
    *pulseThroughput = (uint32_t)parameterValue("PulseThroughput");
    return SUCCESS;
}

int GetSpectrometerParam(uint32_t connectionId, int spu, const char *name, const char *type, double *value, int unused)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    Parameter *parameter = findParameter(name);
    if (!parameter)
        return UNKNOWN_VALUE_NAME;
    char *end;
    *value = strtod(parameter->value, &end);
    if (!type || strcmp(type, "Double") != 0 || end == parameter->value || *end)
        return WRONG_VALUE_TYPE;
    return SUCCESS;
}

int GetSpectrometerParams(uint32_t connectionId, int spu, char *buffer, int *bufferSize)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    char xml[2048];
    int length = sprintf(xml, "<TRTHeaderedClass><ClassInstance Type=\"TRTDetectorHeader\">");
    for (int i = 0; i < PARAMETER_COUNT; i++)
    {
        length += sprintf(xml + length, "<%s>", parameters[i].name);
        for (const char *c = parameters[i].value; *c; c++) /* values set through SendRCLCommand may hold markup */
            length += sprintf(xml + length, *c == '<' ? "&lt;" : *c == '&' ? "&amp;" : "%c", *c);
        length += sprintf(xml + length, "</%s>", parameters[i].name);
    }
    length += sprintf(xml + length, "</ClassInstance></TRTHeaderedClass>");
    if (*bufferSize <= length)
    {
        *bufferSize = length;
        return RESULT_BUFFER_INSUFFICIENT;
    }
    strcpy(buffer, xml);
    *bufferSize = length;
    return SUCCESS;
}

int HyMapStart(uint32_t connectionId, int spu, int pixelTime, int realTime)
{
    CHECK_CONNECTION(connectionId);
    CHECK_SPU(spu);
    if (pixelTime <= 0 || realTime < 0 || imageWidth <= 0 || imageHeight <= 0 || hyperMap.running)
        return WRONG_PARAMETER;
    hyperMap.collected = hyperMap.running = true;
    hyperMap.width = imageWidth;
    hyperMap.height = imageHeight;
    hyperMap.pixelTime = pixelTime;
    hyperMap.realTime = realTime;
    hyperMap.startMs = nowMs();
    hyperMap.collectedMs = 0;
    return SUCCESS;
}

/* Time collected so far, at most realTime (when given); to the end of the frame when asked. */
static double hyperMapMs(bool toFrameEnd)
{
    double elapsed = nowMs() - hyperMap.startMs, frameMs = hyperMap.width * (double)hyperMap.height * hyperMap.pixelTime / 1000.0;
    if (toFrameEnd)
        elapsed = fmax(1, ceil(elapsed / frameMs)) * frameMs;
    return hyperMap.realTime > 0 ? fmin(elapsed, hyperMap.realTime) : elapsed;
}

int HyMapStop(uint32_t connectionId, bool waitForFrameEnd)
{
    CHECK_CONNECTION(connectionId);
    if (!hyperMap.running)
        return WRONG_PARAMETER;
    hyperMap.collectedMs = hyperMapMs(waitForFrameEnd);
    hyperMap.running = false;
    return SUCCESS;
}

/* Writes the map as XML: its size, pixel time and the spectrum summed over its pixels. */
int HyMapSaveToFile(uint32_t connectionId, const char *fileName)
{
    CHECK_CONNECTION(connectionId);
    if (!hyperMap.collected || !fileName)
        return WRONG_PARAMETER;
    FILE *file = fopen(fileName, "w");
    if (!file)
        return FILE_ERROR;

    double collectedMs = hyperMap.running ? hyperMapMs(false) : hyperMap.collectedMs, counts[CHANNELS] = { 0 };
    addCounts(counts, 0, 0, hyperMap.width, hyperMap.height, collectedMs * 0.9 / 1000.0);

    fprintf(file, "<HyperMap Width=\"%d\" Height=\"%d\" PixelTime=\"%d\" RealTime=\"%.0f\">\n<SumSpectrum ChannelCount=\"%d\" CalibrationLin=\"%g\">",
            hyperMap.width, hyperMap.height, hyperMap.pixelTime, collectedMs, CHANNELS, parameterValue("EnergyPerChannel") / 1000.0);
    for (int c = 0; c < CHANNELS; c++)
        fprintf(file, c ? ",%ld" : "%ld", lround(counts[c]));
    fprintf(file, "</SumSpectrum>\n</HyperMap>\n");
    return fclose(file) == 0 ? SUCCESS : FILE_ERROR;
}
