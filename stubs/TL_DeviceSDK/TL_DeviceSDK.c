/*
 * Stand-in for the vendor's native TL_DeviceSDK.dll and for SA201B devices behind it, built for the
 * tests only (as libTL_DeviceSDK.dll.so, the file .NET loads for "TL_DeviceSDK.dll" on Linux).
 * It reports one plugin module (vendor 0x1313, product 0x100A). Its devices are the serial numbers
 * its caller sets with TLStub_SetDevices (tests only); there are none before that. Each device keeps the
 * parameters, arrays and commands the SA201B plugin names, answers commands with HID reports
 * (called on the caller's thread) and keeps the last error per handle for GetError.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <float.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define N(a) ((int)(sizeof(a) / sizeof((a)[0])))

/* Values shared with the BriveTix enums. */
enum { TL_Success = 0, TL_Error = 1 };
enum { Device_Removal = 1 };
enum { GET_NAME_OP = 4, UPDATE_NAME_OP = 1, UPDATE_STATE_OP = 3, CLEAR_PROFILE_OP = 5, CLEAR_ACTIVE_CFG_OP = 6 };
enum { REPORT_SETTINGS = 128, REPORT_PROFILE = 160 };

typedef struct { const char *name, *type, *unit; int size; double def; int setting; } Param;
#define U8(n, u, d, s)  { n, "unsigned char", u, 1, d, s }
#define U16(n, u, d, s) { n, "unsigned short", u, 2, d, s }
#define F32(n, u, d)    { n, "float", u, 4, d, 0 }

/* setting = 1: part of the settings that a device profile stores and loads. */
static const Param PARAMS[] = {
	F32("DCOffsetScaling", "V", 0.05), F32("AmplitudeScaling", "V", 0.05),
	U8("request", "", 0, 0), U16("vendorID", "", 0x1313, 0), U16("productID", "", 0x100A, 0),
	U8("majorVersion", "", 1, 0), U8("minorVersion", "", 0, 0),
	U8("majorDisplayVersion", "", 1, 0), U8("minorDisplayVersion", "", 0, 0), U8("lastErrorID", "", 0, 0),
	U16("knobTimeout", "s", 30, 0), U16("knobBrightness", "%", 75, 0), U8("knobBacklightDisable", "", 0, 0),
	U16("dcOffsetClr", "", 31, 0), U16("sweepExpansionClr", "", 65520, 0), U16("pdAmpGainClr", "", 63488, 0),
	U16("triggerClr", "", 2016, 0), U16("riseTimeClr", "", 63519, 0), U16("amplitudeClr", "", 64512, 0),
	U16("dcOffsetSensitivity", "", 1, 0), U16("sweepExpansionSensitivity", "", 1, 0),
	U16("pdAmpGainSensitivity", "", 1, 0), U16("triggerSensitivity", "", 1, 0),
	U16("riseTimeSensitivity", "", 1, 0), U16("amplitudeSensitivity", "", 1, 0),
	U16("valMinSweepExpand", "", 0, 0), U16("valMaxSweepExpand", "", 6, 0),
	U16("limMinSweepExpand", "", 0, 0), U16("limMaxSweepExpand", "", 6, 0),
	U16("valMinVDCoffset", "", 0, 0), U16("valMaxVDCoffset", "", 300, 0),
	U16("limMinVDCoffset", "", 0, 0), U16("limMaxVDCoffset", "", 300, 0),
	U16("valMinIRiseTime", "ms", 1, 0), U16("valMaxIRiseTime", "ms", 200, 0),
	U16("limMinIRiseTime", "ms", 1, 0), U16("limMaxIRiseTime", "ms", 200, 0),
	U16("valMinVAmplitude", "", 0, 0), U16("valMaxVAmplitude", "", 600, 0),
	U16("limMinVAmplitude", "", 0, 0), U16("limMaxVAmplitude", "", 600, 0),
	U16("valMinITrigger", "%", 1, 0), U16("valMaxITrigger", "%", 99, 0),
	U16("limMinITrigger", "%", 1, 0), U16("limMaxITrigger", "%", 99, 0),
	U8("profile_index", "", 1, 0), U8("profile_OpIndex", "", 0, 0), U8("profile_Op", "", 0, 0),
	U8("profile_OpStatus", "", 0, 0),
	U16("valSweepExpand", "", 1, 1), U16("valVDCoffset", "", 300, 1), U16("valIRiseTime", "ms", 1, 1),
	U16("valVAmplitude", "", 600, 1), U16("valITrigger", "%", 50, 1), U16("valDetectorGain", "", 1, 1),
	U8("sweepMode", "", 0, 1), U8("valbAmplitudeEnabled", "", 1, 1), U8("isBlankSet", "", 0, 1),
	U8("saveEnableState", "", 0, 1), U8("ActiveCfg", "", 0, 0), U8("Privilege", "", 1, 0),
};

/* Byte arrays; a text array holds UTF-8 text padded with NULs. */
typedef struct { const char* name; int size; } Array;
static const Array ARRAYS[] = {
	{ "manufacturerName", 32 }, { "productName", 32 }, { "serialNumber", 32 }, { "errors", 8 },
	{ "errorString", 64 }, { "friendlyName", 32 }, { "profile_data", 32 }, { "name", 32 },
};

#define SLOTS 5
typedef struct {
	int used, open;
	char sn[32];
	unsigned char val[N(PARAMS)][4];
	unsigned char arr[N(ARRAYS)][64];
	int slot_used[SLOTS];
	char slot_name[SLOTS][32];
	unsigned char slot_val[SLOTS][N(PARAMS)][4];
	void (*hid)(unsigned char report_id);
	uint32_t hid_id;
} Device;

static Device devs[8];
static int module;                      /* its address is the module handle */
static uint32_t next_id;
static struct { void (*cb)(void* param); uint32_t id; } change_handlers[8];

/* ---- errors, kept per handle until GetError reads them or the next call on that handle ---- */

static struct { const void* h; char text[128]; } errs[32];
static pthread_mutex_t err_lock = PTHREAD_MUTEX_INITIALIZER;

static int err_slot(const void* h, int create) {
	int i, free_slot = -1;
	for (i = 0; i < N(errs); i++) {
		if (errs[i].text[0] && errs[i].h == h) return i;
		if (!errs[i].text[0] && free_slot < 0) free_slot = i;
	}
	return create ? free_slot : -1;
}

/* text NULL clears the handle's error. */
static void set_error(const void* h, const char* text) {
	pthread_mutex_lock(&err_lock);
	int i = err_slot(h, text != NULL);
	if (i >= 0) {
		errs[i].h = h;
		snprintf(errs[i].text, sizeof errs[i].text, "%s", text ? text : "");
	}
	pthread_mutex_unlock(&err_lock);
}

int GetError(void* h, char* info_buffer, int info_buffer_size) {
	int status = TL_Success;
	pthread_mutex_lock(&err_lock);
	int i = err_slot(h, 0);
	if (info_buffer && info_buffer_size > 0) info_buffer[0] = 0;
	if (i >= 0) {
		status = TL_Error;
		if (info_buffer && info_buffer_size > 0) snprintf(info_buffer, info_buffer_size, "%s", errs[i].text);
		errs[i].text[0] = 0;
	}
	pthread_mutex_unlock(&err_lock);
	return status;
}

/* ---- helpers ---- */

static void put(char* buf, int* size, const char* s) {
	if (buf && size && *size > 0) {
		snprintf(buf, *size, "%s", s);
		*size = (int)strlen(buf);
	}
}

/* The device of a handle, or NULL; leaves its error as it is. */
static Device* device(void* h) {
	for (int i = 0; i < N(devs); i++)
		if (h == &devs[i] && devs[i].used) return &devs[i];
	return NULL;
}

/* Starts a call on a device handle: clears its error, or sets one and returns NULL. */
static Device* dev_of(void* h) {
	Device* d = device(h);
	set_error(h, d ? NULL : "Invalid device handle");
	return d;
}

static Device* open_dev(void* h) {
	Device* d = dev_of(h);
	if (d && !d->open) { set_error(h, "Device is not open"); return NULL; }
	return d;
}

static int find(const char* name, const void* table, int count, size_t stride) {
	for (int i = 0; name && i < count; i++)
		if (!strcmp(*(const char* const*)((const char*)table + i * stride), name)) return i;
	return -1;
}
#define PIDX(n) find(n, PARAMS, N(PARAMS), sizeof(Param))
#define AIDX(n) find(n, ARRAYS, N(ARRAYS), sizeof(Array))

static int index_of(const void* h, const void* table, int count, size_t stride) {
	for (int i = 0; i < count; i++)
		if (h == (const char*)table + i * stride) return i;
	return -1;
}

static unsigned get_u(Device* d, const char* name) {
	int i = PIDX(name);
	return d->val[i][0] | (PARAMS[i].size > 1 ? d->val[i][1] << 8 : 0);
}

static void set_u(Device* d, const char* name, unsigned v) {
	int i = PIDX(name);
	memset(d->val[i], 0, 4);
	d->val[i][0] = v & 0xFF;
	if (PARAMS[i].size > 1) d->val[i][1] = (v >> 8) & 0xFF;
}

static void set_text(Device* d, const char* name, const char* s) {
	int i = AIDX(name);
	memset(d->arr[i], 0, sizeof d->arr[i]);
	strncpy((char*)d->arr[i], s, ARRAYS[i].size - 1);
}

/* settings_only: only the settings that report 128 carries. */
static void defaults(Device* d, int settings_only) {
	for (int i = 0; i < N(PARAMS); i++) {
		float f = (float)PARAMS[i].def;
		if (settings_only && !PARAMS[i].setting) continue;
		if (PARAMS[i].size == 4) memcpy(d->val[i], &f, 4);
		else set_u(d, PARAMS[i].name, (unsigned)PARAMS[i].def);
	}
}

static void report(Device* d, unsigned char id) {
	if (d->hid) d->hid(id);
}

static const char* library_path(void) {
	static Dl_info info;
	return dladdr((void*)library_path, &info) && info.dli_fname ? info.dli_fname : "";
}

/* ---- commands ---- */

/* The selected profile slot (profile_index 1..5) as 0..4, or -1 with an error set. */
static int slot_of(Device* d) {
	unsigned i = get_u(d, "profile_index");
	if (i >= 1 && i <= SLOTS) return (int)i - 1;
	set_error(d, "Invalid profile index");
	return -1;
}

static void profile_report(Device* d, unsigned op, unsigned index, const char* name) {
	set_u(d, "profile_OpStatus", 0);
	set_u(d, "profile_Op", op);
	set_u(d, "profile_OpIndex", index);
	set_text(d, "profile_data", name);
	report(d, REPORT_PROFILE);
}

static void cmd_get_profile_name(Device* d) {
	int s = slot_of(d);
	if (s >= 0) profile_report(d, GET_NAME_OP, s + 1, d->slot_used[s] ? d->slot_name[s] : "-----");
}

static void cmd_save_profile(Device* d) {
	int s = slot_of(d);
	if (s < 0) return;
	d->slot_used[s] = 1;
	memcpy(d->slot_name[s], d->arr[AIDX("profile_data")], sizeof d->slot_name[s] - 1);
	memcpy(d->slot_val[s], d->val, sizeof d->val);
	profile_report(d, UPDATE_NAME_OP, s + 1, d->slot_name[s]);
}

static void cmd_load_profile(Device* d) {
	int s = slot_of(d);
	if (s < 0) return;
	if (!d->slot_used[s]) { set_error(d, "Profile slot is empty"); return; }
	for (int i = 0; i < N(PARAMS); i++)
		if (PARAMS[i].setting) memcpy(d->val[i], d->slot_val[s][i], 4);
	set_u(d, "ActiveCfg", s + 1);
	set_text(d, "name", d->slot_name[s]);
	profile_report(d, UPDATE_STATE_OP, s + 1, d->slot_name[s]);
	report(d, REPORT_SETTINGS);
}

static void cmd_clear_profile(Device* d) {
	int s = slot_of(d);
	if (s < 0) return;
	d->slot_used[s] = 0;
	d->slot_name[s][0] = 0;
	if (get_u(d, "ActiveCfg") == (unsigned)s + 1) {
		set_u(d, "ActiveCfg", 0);
		set_text(d, "name", "");
	}
	profile_report(d, CLEAR_PROFILE_OP, s + 1, "-----");
}

/* Current settings become the startup settings, so no profile is active any more. */
static void cmd_save(Device* d) {
	set_u(d, "ActiveCfg", 0);
	set_text(d, "name", "");
	profile_report(d, CLEAR_ACTIVE_CFG_OP, 0, "");
}

static void cmd_restore_default(Device* d) {
	defaults(d, 1);
	report(d, REPORT_SETTINGS);
}

static const struct { const char* name; void (*run)(Device* d); } COMMANDS[] = {
	{ "restoreDefault", cmd_restore_default }, { "save", cmd_save },
	{ "clearProfile", cmd_clear_profile }, { "loadProfile", cmd_load_profile },
	{ "saveProfile", cmd_save_profile }, { "getProfileName", cmd_get_profile_name },
};

/* ---- test entry point: the device list ---- */

static void init_device(Device* d, const char* sn) {
	memset(d, 0, sizeof *d);
	d->used = 1;
	snprintf(d->sn, sizeof d->sn, "%s", sn);
	defaults(d, 0);
	set_text(d, "manufacturerName", "Thorlabs");
	set_text(d, "productName", "SA201B");
	set_text(d, "serialNumber", d->sn);
}

/*
 * Makes the module's devices the comma-separated serial numbers. A device whose serial stays keeps
 * its slot and state; a new serial gets a fresh device. Each device that goes away is reported to
 * the device change handlers as a removal.
 */
void TLStub_SetDevices(const char* serials) {
	char list[512], *save = NULL;
	const char* wanted[N(devs)];
	int n = 0, removed = 0, i, k;
	snprintf(list, sizeof list, "%s", serials ? serials : "");
	for (char* t = strtok_r(list, ", ", &save); t && n < N(devs); t = strtok_r(NULL, ", ", &save))
		wanted[n++] = t;

	for (i = 0; i < N(devs); i++) {
		if (!devs[i].used) continue;
		for (k = 0; k < n && strcmp(wanted[k], devs[i].sn); k++) {}
		if (k == n) { devs[i].used = 0; removed++; }
	}
	for (k = 0; k < n; k++) {
		int found = 0, free_slot = -1;
		for (i = 0; i < N(devs); i++) {
			if (devs[i].used && !strcmp(devs[i].sn, wanted[k])) found = 1;
			if (!devs[i].used && free_slot < 0) free_slot = i;
		}
		if (!found && free_slot >= 0) init_device(&devs[free_slot], wanted[k]);
	}

	struct { int notification; } param = { Device_Removal };
	for (; removed > 0; removed--)
		for (i = 0; i < N(change_handlers); i++)
			if (change_handlers[i].cb) change_handlers[i].cb(&param);
}

/* ---- plugin manager ---- */

void OpenPluginManager(void) {
	set_error(NULL, NULL);
}

void RegisterDeviceChangeNotification(void (*eventHandler)(void* notification_param), uint32_t* handlerID) {
	set_error(NULL, NULL);
	for (int i = 0; i < N(change_handlers); i++)
		if (!change_handlers[i].cb) {
			change_handlers[i].cb = eventHandler;
			change_handlers[i].id = *handlerID = ++next_id;
			return;
		}
	set_error(NULL, "Too many device change handlers");
}

void UnregisterDeviceChangeNotification(uint32_t handlerID) {
	set_error(NULL, NULL);
	for (int i = 0; i < N(change_handlers); i++)
		if (change_handlers[i].cb && change_handlers[i].id == handlerID) {
			change_handlers[i].cb = NULL;
			return;
		}
	set_error(NULL, "Unknown device change handler id");
}

void GetSDKPropertyString(int propertySel, char* info_buffer, int* info_buffer_size) {
	set_error(NULL, NULL);
	put(info_buffer, info_buffer_size, propertySel == 0 ? "1" : "0");
}

/* The directory this library was loaded from. */
void GetAppDirectory(char* info_buffer, int* info_buffer_size) {
	char dir[512];
	snprintf(dir, sizeof dir, "%s", library_path());
	char* slash = strrchr(dir, '/');
	if (slash) *slash = 0;
	set_error(NULL, NULL);
	put(info_buffer, info_buffer_size, dir);
}

int NumAvailablePluginModules(void) {
	set_error(NULL, NULL);
	return 1;
}

void* GetPluginModule(int moduleIndex) {
	set_error(NULL, moduleIndex == 1 ? NULL : "Invalid module index");
	return moduleIndex == 1 ? &module : NULL;
}

/* ---- module ---- */

void GetModuleProperty(void* hModule, int propertySelection, char* info_buffer, int* info_buffer_size) {
	static const char* const values[] = { "SA201B", NULL, "0x1313", "0x100A", "1", "0" };
	if (hModule != &module || propertySelection < 0 || propertySelection >= N(values)) {
		set_error(hModule, "Invalid module handle or property");
		return;
	}
	set_error(hModule, NULL);
	put(info_buffer, info_buffer_size, values[propertySelection] ? values[propertySelection] : library_path());
}

int NumDevices(void* hModule) {
	int n = 0;
	set_error(hModule, hModule == &module ? NULL : "Invalid module handle");
	for (int i = 0; hModule == &module && i < N(devs); i++) n += devs[i].used;
	return n;
}

/* deviceIndex is 1-based, counting the devices present. */
void* GetPluginDevice(void* hModule, int deviceIndex) {
	for (int i = 0; hModule == &module && i < N(devs); i++)
		if (devs[i].used && --deviceIndex == 0) { set_error(hModule, NULL); return &devs[i]; }
	set_error(hModule, "Invalid module handle or device index");
	return NULL;
}

/* ---- device ---- */

void GetDeviceProperty(void* hDev, int propertySel, char* info_buffer, int* info_buffer_size) {
	Device* d = dev_of(hDev);
	char s[256];
	if (!d) return;
	int slot = (int)(d - devs);
	switch (propertySel) {
	case 0: snprintf(s, sizeof s, "1.0"); break;
	case 1: snprintf(s, sizeof s, "0x1313"); break;
	case 2: snprintf(s, sizeof s, "0x100A"); break;
	case 3: snprintf(s, sizeof s, "\\\\?\\hid#vid_1313&pid_100a#%s", d->sn); break;
	case 4: snprintf(s, sizeof s, "\\\\?\\usb#vid_1313&pid_100a#%s", d->sn); break;
	case 5: snprintf(s, sizeof s, "COM%d", slot + 3); break;
	case 6: snprintf(s, sizeof s, "%s", d->sn); break;
	case 7: snprintf(s, sizeof s, "SA201B"); break;
	case 8: snprintf(s, sizeof s, "Thorlabs"); break;
	case 9: snprintf(s, sizeof s, "%u.%u", get_u(d, "majorVersion"), get_u(d, "minorVersion")); break;
	case 10: snprintf(s, sizeof s, "%u.%u", get_u(d, "majorDisplayVersion"), get_u(d, "minorDisplayVersion")); break;
	case 11: snprintf(s, sizeof s, "%s", library_path()); break;
	default: set_error(hDev, "Invalid device property"); return;
	}
	put(info_buffer, info_buffer_size, s);
}

int OpenDevice(void* hDev) {
	Device* d = dev_of(hDev);
	if (!d) return -1;
	d->open = 1;
	return 0;
}

int CloseDevice(void* hDev) {
	Device* d = dev_of(hDev);
	if (!d) return -1;
	d->open = 0;
	return 0;
}

/* ---- parameters ---- */

void GetParameterHandle(void* hDev, const char* parameter_name, void** hParam) {
	int i = PIDX(parameter_name);
	*hParam = device(hDev) && i >= 0 ? (void*)&PARAMS[i] : NULL;
}

void GetParameterProperty(void* hParam, char* param_name, char* param_unit, char* data_type, int* access_mode, int* data_size, int* channels) {
	int i = index_of(hParam, PARAMS, N(PARAMS), sizeof(Param));
	if (i < 0) { set_error(hParam, "Invalid parameter handle"); return; }
	set_error(hParam, NULL);
	snprintf(param_name, 32, "%s", PARAMS[i].name);
	snprintf(param_unit, 32, "%s", PARAMS[i].unit);
	snprintf(data_type, 32, "%s", PARAMS[i].type);
	*access_mode = 3; /* read and write */
	*data_size = PARAMS[i].size;
	*channels = 1;
}

/* The range of the parameter's data type; at most size_of_variable bytes are written to each. */
void GetParameterRange(void* hParam, int channel_id, void* min, void* max, int size_of_variable) {
	int i = index_of(hParam, PARAMS, N(PARAMS), sizeof(Param));
	unsigned char lo[4] = { 0 }, hi[4] = { 0xFF, 0xFF, 0, 0 };
	(void)channel_id;
	if (i < 0) { set_error(hParam, "Invalid parameter handle"); return; }
	set_error(hParam, NULL);
	if (PARAMS[i].size == 4) {
		float fl = -FLT_MAX, fh = FLT_MAX;
		memcpy(lo, &fl, 4);
		memcpy(hi, &fh, 4);
	}
	int n = size_of_variable < PARAMS[i].size ? size_of_variable : PARAMS[i].size;
	memset(min, 0, size_of_variable);
	memset(max, 0, size_of_variable);
	memcpy(min, lo, n);
	memcpy(max, hi, n);
}

/* Value bytes are little-endian; a smaller or larger variable gets the low bytes, zero-extended. */
void GetParameterValueFromDevice(void* hDev, void* hParam, int channel_id, void* value, int size_of_variable) {
	Device* d = open_dev(hDev);
	int i = index_of(hParam, PARAMS, N(PARAMS), sizeof(Param));
	(void)channel_id;
	if (!d) return;
	if (i < 0) { set_error(hDev, "Invalid parameter handle"); return; }
	memset(value, 0, size_of_variable);
	memcpy(value, d->val[i], size_of_variable < PARAMS[i].size ? size_of_variable : PARAMS[i].size);
}

void SetParameterValueToDevice(void* hDev, void* hParam, int channel_id, void* value, int size_of_variable) {
	Device* d = open_dev(hDev);
	int i = index_of(hParam, PARAMS, N(PARAMS), sizeof(Param));
	(void)channel_id;
	if (!d) return;
	if (i < 0) { set_error(hDev, "Invalid parameter handle"); return; }
	memset(d->val[i], 0, 4);
	memcpy(d->val[i], value, size_of_variable < PARAMS[i].size ? size_of_variable : PARAMS[i].size);
	/* Writing 0x80 to request clears the device's error list. */
	if (i == PIDX("request") && d->val[i][0] == 0x80) {
		memset(d->arr[AIDX("errors")], 0, sizeof d->arr[0]);
		set_text(d, "errorString", "");
		set_u(d, "lastErrorID", 0);
	}
}

/* ---- arrays ---- */

void GetArrayHandle(void* hDev, const char* array_name, void** hArray) {
	int i = AIDX(array_name);
	*hArray = device(hDev) && i >= 0 ? (void*)&ARRAYS[i] : NULL;
}

void GetArrayProperty(void* hArray, char* array_name, char* array_unit, char* data_type, int* dimensions, int* size1, int* size2, int* size3, int* total_bytes) {
	int i = index_of(hArray, ARRAYS, N(ARRAYS), sizeof(Array));
	if (i < 0) { set_error(hArray, "Invalid array handle"); return; }
	set_error(hArray, NULL);
	snprintf(array_name, 32, "%s", ARRAYS[i].name);
	snprintf(array_unit, 32, "%s", "");
	snprintf(data_type, 32, "%s", "unsigned char");
	*dimensions = 1;
	*size1 = *total_bytes = ARRAYS[i].size;
	*size2 = *size3 = 0;
}

/* buffer holds the array's Size1 bytes. */
void GetArrayDataFromDevice(void* hDev, void* hArray, int channel_id, void* buffer) {
	Device* d = open_dev(hDev);
	int i = index_of(hArray, ARRAYS, N(ARRAYS), sizeof(Array));
	(void)channel_id;
	if (!d) return;
	if (i < 0) { set_error(hDev, "Invalid array handle"); return; }
	memcpy(buffer, d->arr[i], ARRAYS[i].size);
}

void SetArrayDataToDevice(void* hDev, void* hArray, int channel_id, void* buffer) {
	Device* d = open_dev(hDev);
	int i = index_of(hArray, ARRAYS, N(ARRAYS), sizeof(Array));
	(void)channel_id;
	if (!d) return;
	if (i < 0) { set_error(hDev, "Invalid array handle"); return; }
	memcpy(d->arr[i], buffer, ARRAYS[i].size);
}

/* ---- commands ---- */

void GetCommandHandle(void* hDev, const char* command_name, void** hCommand) {
	int i = find(command_name, COMMANDS, N(COMMANDS), sizeof COMMANDS[0]);
	*hCommand = device(hDev) && i >= 0 ? (void*)&COMMANDS[i] : NULL;
}

void ExecuteCommand(void* hDev, void* hCommand, int channel_id) {
	Device* d = open_dev(hDev);
	int i = index_of(hCommand, COMMANDS, N(COMMANDS), sizeof COMMANDS[0]);
	(void)channel_id;
	if (!d) return;
	if (i < 0) { set_error(hDev, "Invalid command handle"); return; }
	COMMANDS[i].run(d);
}

/* ---- HID reports ---- */

void SubscribeToHIDEvent(void* hDev, void (*eventHandler)(unsigned char report_id), uint32_t* handlerID) {
	Device* d = open_dev(hDev);
	if (!d) return;
	d->hid = eventHandler;
	d->hid_id = *handlerID = ++next_id;
}

void UnSubscribeToHIDEvent(void* hDev, uint32_t handlerID) {
	Device* d = dev_of(hDev);
	if (!d) return;
	if (!d->hid || d->hid_id != handlerID) { set_error(hDev, "Unknown HID handler id"); return; }
	d->hid = NULL;
	d->hid_id = 0;
}

int IsHIDEventUnsubscribed(void* hDev) {
	Device* d = dev_of(hDev);
	return !d || !d->hid;
}

/* ---- COM port and export ---- */

/* The SA201B's serial port needs no state here: opening succeeds for any present device. */
int OpenComPort(void* hDev) {
	return dev_of(hDev) != NULL;
}

void CloseComPort(void* hDev) {
	dev_of(hDev);
}

void ExportConfigurationToFile(void* hDev, const char* filePath) {
	Device* d = dev_of(hDev);
	FILE* f;
	int i;
	if (!d) return;
	if (!filePath || !(f = fopen(filePath, "w"))) { set_error(hDev, "Cannot write the configuration file"); return; }
	fprintf(f, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configuration Device=\"SA201B\" Version=\"1.0\">\n  <Parameters>\n");
	for (i = 0; i < N(PARAMS); i++)
		fprintf(f, "    <Parameter Name=\"%s\" Type=\"%s\" Unit=\"%s\" />\n", PARAMS[i].name, PARAMS[i].type, PARAMS[i].unit);
	fprintf(f, "  </Parameters>\n  <Arrays>\n");
	for (i = 0; i < N(ARRAYS); i++)
		fprintf(f, "    <Array Name=\"%s\" Type=\"unsigned char\" Unit=\"\" Size=\"%d\" />\n", ARRAYS[i].name, ARRAYS[i].size);
	fprintf(f, "  </Arrays>\n  <Commands>\n");
	for (i = 0; i < N(COMMANDS); i++)
		fprintf(f, "    <Command Name=\"%s\" />\n", COMMANDS[i].name);
	fprintf(f, "  </Commands>\n</Configuration>\n");
	if (fclose(f)) set_error(hDev, "Cannot write the configuration file");
}
