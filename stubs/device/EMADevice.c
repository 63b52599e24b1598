/*
 * Stand-in for the head tracker's native libraries EMADevice_DLL, EMATracker_DLL and
 * EMAGestureAnalyzer_DLL, which need the device and its driver. It is one library with one
 * state, built as libEMADevice_DLL.so with the other two names linked to it. It keeps handles,
 * callbacks and settings, and replays samples from the text file named in EMA_SAMPLES, one a
 * line:
 *   track    AccX AccY AccZ AngX AngY AngZ North Pitch Roll Yaw
 *   scroll   yaw pitch roll targetX targetY targetZ rayX rayY rayZ direction zone
 *   gesture  type degree
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The codes of Fenrenex.SDK.Error. */
#define ERROR_NOT_OPEN		1
#define ERROR_NO_INTERFACE	2

#define MAX_OBJECTS		256
#define MAX_SPEED_ZONES		8
#define ALL_DIRECTIONS		3

typedef struct { float accX, accY, accZ, angX, angY, angZ, north, pitch, roll, yaw; } DeviceData;
typedef struct { float yaw, pitch, roll, target[3], ray[3]; int32_t direction, zone; } ScrollCommand;
typedef struct { int32_t gesture, degree; } GestureCommand;
typedef struct { float threshold; int32_t timeInterval, settleTime; } GestureThresholds;

typedef uint32_t (*TrackCallback)(DeviceData *data, uint32_t key);
typedef uint32_t (*ScrollCallback)(ScrollCommand *command, uint32_t key);
typedef uint32_t (*GestureCallback)(GestureCommand *command, uint32_t key);

enum Kind { FREE, DEVICE, TRACKER, ANALYZER };

typedef struct {
	uint32_t handle;
	enum Kind kind;
	TrackCallback track;
	uint32_t trackKey;
	ScrollCallback scroll;
	uint32_t scrollKey;
	GestureCallback gesture;
	uint32_t gestureKey;
	uint32_t pollingPeriod;
	float viewDistance, zoneAngle, speedZones[MAX_SPEED_ZONES];
	int32_t speedZoneCount;
	GestureThresholds thresholds[ALL_DIRECTIONS];
} Object;

static Object objects[MAX_OBJECTS];
static uint32_t lastHandle = 0;
static uint32_t lastError = 0;

static uint32_t fail(uint32_t error)
{
	lastError = error;
	return error;
}

static Object *find(uint32_t handle, enum Kind kind)
{
	for (int i = 0; handle != 0 && i < MAX_OBJECTS; i++)
		if (objects[i].handle == handle && objects[i].kind == kind)
			return &objects[i];
	return NULL;
}

/* A new object of that kind on an open device (or a new device); its handle, else 0. */
static uint32_t create(enum Kind kind, uint32_t device, uint32_t error)
{
	if (kind != DEVICE && !find(device, DEVICE)) {
		fail(error);
		return 0;
	}
	for (int i = 0; i < MAX_OBJECTS; i++) {
		if (objects[i].kind == FREE) {
			memset(&objects[i], 0, sizeof objects[i]);
			objects[i].kind = kind;
			objects[i].handle = ++lastHandle;
			return lastHandle;
		}
	}
	fail(error);
	return 0;
}

static uint32_t destroy(uint32_t handle, enum Kind kind, uint32_t error)
{
	Object *o = find(handle, kind);
	if (!o)
		return fail(error);
	memset(o, 0, sizeof *o);
	return 0;
}

/* Sends the sample file's lines of one kind through the object's callback, in file order. */
static void replay(Object *o, const char *what)
{
	const char *path = getenv("EMA_SAMPLES");
	char line[512], word[16];
	FILE *f;

	if (!path || !(f = fopen(path, "r")))
		return;
	while (fgets(line, sizeof line, f)) {
		if (sscanf(line, "%15s", word) != 1 || strcmp(word, what) != 0)
			continue;
		if (!strcmp(what, "track") && o->track) {
			DeviceData d;
			if (sscanf(line, "%*s %f %f %f %f %f %f %f %f %f %f", &d.accX, &d.accY, &d.accZ,
				   &d.angX, &d.angY, &d.angZ, &d.north, &d.pitch, &d.roll, &d.yaw) == 10)
				o->track(&d, o->trackKey);
		} else if (!strcmp(what, "scroll") && o->scroll) {
			ScrollCommand c;
			if (sscanf(line, "%*s %f %f %f %f %f %f %f %f %f %d %d", &c.yaw, &c.pitch, &c.roll,
				   &c.target[0], &c.target[1], &c.target[2], &c.ray[0], &c.ray[1], &c.ray[2],
				   &c.direction, &c.zone) == 11)
				o->scroll(&c, o->scrollKey);
		} else if (!strcmp(what, "gesture") && o->gesture) {
			GestureCommand c;
			if (sscanf(line, "%*s %d %d", &c.gesture, &c.degree) == 2)
				o->gesture(&c, o->gestureKey);
		}
	}
	fclose(f);
}

#define TRACKER(handle)		Object *o = find(handle, TRACKER); if (!o) return fail(ERROR_NOT_OPEN)
#define ANALYZER(handle)	Object *o = find(handle, ANALYZER); if (!o) return fail(ERROR_NO_INTERFACE)

/* EMADevice_DLL */

uint32_t Open(uint32_t flags) { (void)flags; return create(DEVICE, 0, 0); }
void Close(uint32_t handle) { destroy(handle, DEVICE, ERROR_NOT_OPEN); }
uint32_t GetLastError(void) { return lastError; }
uint32_t GetGestureAnalyzerLastError(void) { return lastError; }

/* EMATracker_DLL */

uint32_t OpenTracker(uint32_t device) { return create(TRACKER, device, ERROR_NOT_OPEN); }
uint32_t CloseTracker(uint32_t handle) { return destroy(handle, TRACKER, ERROR_NOT_OPEN); }

uint32_t SetScrollCallback(uint32_t handle, ScrollCallback callback, uint32_t key)
{
	TRACKER(handle);
	o->scroll = callback;
	o->scrollKey = key;
	return 0;
}

uint32_t SetTrackCallback(uint32_t handle, TrackCallback callback, uint32_t key)
{
	TRACKER(handle);
	o->track = callback;
	o->trackKey = key;
	return 0;
}

uint32_t EnableTracking(uint32_t handle, int enable)
{
	TRACKER(handle);
	if (enable)
		replay(o, "track");
	return 0;
}

uint32_t EnableScrolling(uint32_t handle, int enable)
{
	TRACKER(handle);
	if (enable)
		replay(o, "scroll");
	return 0;
}

uint32_t EnablePolling(uint32_t handle, int enable) { return EnableScrolling(handle, enable); }
uint32_t EnableKeepAlive(uint32_t handle, int enable) { TRACKER(handle); (void)enable; return 0; }
uint32_t ResetViewCenter(uint32_t handle) { TRACKER(handle); return 0; }

uint32_t SetPollingPeriod(uint32_t handle, uint32_t period) { TRACKER(handle); o->pollingPeriod = period; return 0; }
uint32_t GetPollingPeriod(uint32_t handle, uint32_t *period) { TRACKER(handle); *period = o->pollingPeriod; return 0; }
uint32_t SetViewDistance(uint32_t handle, float distance) { TRACKER(handle); o->viewDistance = distance; return 0; }
uint32_t GetViewDistance(uint32_t handle, float *distance) { TRACKER(handle); *distance = o->viewDistance; return 0; }
uint32_t SetZoneAngle(uint32_t handle, float angle) { TRACKER(handle); o->zoneAngle = angle; return 0; }
uint32_t GetZoneAngle(uint32_t handle, float *angle) { TRACKER(handle); *angle = o->zoneAngle; return 0; }

uint32_t SetSpeedZones(uint32_t handle, const float *zones, int32_t total)
{
	TRACKER(handle);
	if (total > MAX_SPEED_ZONES)
		total = MAX_SPEED_ZONES;	/* keeps what fits */
	memcpy(o->speedZones, zones, total * sizeof *zones);
	o->speedZoneCount = total;
	return 0;
}

uint32_t GetSpeedZones(uint32_t handle, float *zones, int32_t *total)
{
	TRACKER(handle);
	memcpy(zones, o->speedZones, o->speedZoneCount * sizeof *zones);
	*total = o->speedZoneCount;
	return 0;
}

/* EMAGestureAnalyzer_DLL */

uint32_t OpenGestureAnalyzer(uint32_t device) { return create(ANALYZER, device, ERROR_NO_INTERFACE); }
uint32_t CloseGestureAnalyzer(uint32_t handle) { return destroy(handle, ANALYZER, ERROR_NO_INTERFACE); }

uint32_t SetGestureCallback(uint32_t handle, GestureCallback callback, uint32_t key)
{
	ANALYZER(handle);
	o->gesture = callback;
	o->gestureKey = key;
	return 0;
}

uint32_t SetTrackerCallback(uint32_t handle, TrackCallback callback, uint32_t key)
{
	ANALYZER(handle);
	o->track = callback;
	o->trackKey = key;
	return 0;
}

uint32_t EnableGestureAnalyzer(uint32_t handle, int enable)
{
	ANALYZER(handle);
	if (enable)
		replay(o, "gesture");
	return 0;
}

uint32_t EnableTracker(uint32_t handle, int enable)
{
	ANALYZER(handle);
	if (enable)
		replay(o, "track");
	return 0;
}

uint32_t EnableKeepAliveToTracker(uint32_t handle, int enable) { ANALYZER(handle); (void)enable; return 0; }

uint32_t SetGestureThresholds(uint32_t handle, int32_t direction, const GestureThresholds *thresholds)
{
	ANALYZER(handle);
	if (direction < 0 || direction > ALL_DIRECTIONS)
		return fail(ERROR_NO_INTERFACE);
	for (int i = 0; i < ALL_DIRECTIONS; i++)
		if (direction == i || direction == ALL_DIRECTIONS)
			o->thresholds[i] = *thresholds;
	return 0;
}

uint32_t GetGestureThresholds(uint32_t handle, int32_t direction, GestureThresholds *thresholds)
{
	ANALYZER(handle);
	if (direction < 0 || direction >= ALL_DIRECTIONS)
		return fail(ERROR_NO_INTERFACE);
	*thresholds = o->thresholds[direction];
	return 0;
}
