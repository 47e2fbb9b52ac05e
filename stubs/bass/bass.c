/* Stand-in of the BASS audio library (plain device stand-in for CAudio's DllImport("bass")): no URL is fetched, no sound is made. */

#define MAX_STREAMS 1024

typedef struct {
	int handle;
} stream;

static stream streams[MAX_STREAMS];
static int lastHandle = 0;

static stream *find(int handle) {
	int i;
	if (handle == 0) {
		return 0;
	}
	for (i = 0; i < MAX_STREAMS; i++) {
		if (streams[i].handle == handle) {
			return &streams[i];
		}
	}
	return 0;
}

int BASS_Init(int device, int freq, int flags, void *win, void *clsid) {
	return 1;
}

int BASS_Free(void) {
	int i;
	for (i = 0; i < MAX_STREAMS; i++) {
		streams[i].handle = 0;
	}
	return 1;
}

int BASS_SetDevice(int device) {
	return 1;
}

int BASS_SetVolume(float volume) {
	return 1;
}

int BASS_SetConfig(int option, int value) {
	return 1;
}

int BASS_StreamCreateURL(const char *url, int offset, int flags, void *proc, void *user) {
	stream *s = 0;
	int i;
	for (i = 0; i < MAX_STREAMS && !s; i++) {
		if (streams[i].handle == 0) {
			s = &streams[i];
		}
	}
	if (!s) {
		return 0;
	}
	s->handle = ++lastHandle;
	return s->handle;
}

int BASS_StreamFree(int handle) {
	stream *s = find(handle);
	if (!s) {
		return 0;
	}
	s->handle = 0;
	return 1;
}

int BASS_ChannelPlay(int handle, int restart) {
	return find(handle) != 0;
}

int BASS_ChannelStop(int handle) {
	return find(handle) != 0;
}

int BASS_ChannelSetAttribute(int handle, int attrib, float value) {
	return find(handle) != 0;
}
