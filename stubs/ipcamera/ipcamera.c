/*
 * Stands in for the camera's native SDK `ipcamera` (libipcamera.so, bound with [DllImport("ipcamera")]):
 * the live stream state (UNJni), the ijkplayer software player (IjkMediaPlayer's natives) and the frame
 * recorder (UNJni), working through ffprobe and ffmpeg. Only the exports the app calls.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* ---- live stream ---- */

/* 0 stop, 1 starting, 2 started, 3 stopping: the C# camera link writes it, PreviewView reads it. */
static int32_t video_stream_state;

void UnityInitNetClient(void) { video_stream_state = 0; }

int32_t *UnityGetVideoStreamState(void) { return &video_stream_state; }

/* ---- software player ---- */

enum { MEDIA_PREPARED = 1, MEDIA_PLAYBACK_COMPLETE = 2, MEDIA_BUFFERING_UPDATE = 3, MEDIA_ERROR = 100 };
enum { MEDIA_ERROR_UNKNOWN = 1, MEDIA_ERROR_IO = -1004 };
#define QUEUE_SIZE 16

typedef struct { int32_t width, height, frames; float seconds; } FrameInfo; /* ShowPhotosView.FrameInfo */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static FrameInfo info;             /* of the open video, zero when none is */
static char *source;
static int generation;             /* a new player drops the probe of an older one */
static int prepared, playing;
static int64_t duration_ms;
static int64_t base_ms;            /* position when playing started, or while paused */
static double started_at;          /* monotonic seconds when base_ms was set */
static int record_frame = -1;      /* last frame the recorder took; -1: play on the clock */
static int64_t frames_written;     /* frames recorded since base_ms was set */
static int32_t queue[QUEUE_SIZE][3];
static int queue_head, queue_len;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void post(int what, int arg1, int arg2)
{
    if (queue_len == QUEUE_SIZE)
        return;
    int32_t *m = queue[(queue_head + queue_len++) % QUEUE_SIZE];
    m[0] = what;
    m[1] = arg1;
    m[2] = arg2;
}

static void set_position(int64_t ms)
{
    base_ms = ms;
    started_at = now();
    frames_written = 0;
}

/* The position now (lock held): on the clock, or while stepping one frame per recorded frame.
   Reaching the end completes playback. */
static int64_t position(void)
{
    if (!prepared)
        return 0;
    int64_t pos = base_ms;
    if (record_frame >= 0)
        pos += frames_written * duration_ms / info.frames;
    else if (playing)
        pos += (int64_t)((now() - started_at) * 1000);
    if (pos >= duration_ms) {
        pos = duration_ms;
        if (playing) {
            playing = 0;
            set_position(pos);
            post(MEDIA_PLAYBACK_COMPLETE, 0, 0);
        }
    }
    return pos;
}

static void reset(void)
{
    generation++;
    free(source);
    source = NULL;
    prepared = playing = 0;
    duration_ms = 0;
    memset(&info, 0, sizeof info);
    set_position(0);
    queue_len = 0;
}

/* A shell command: prefix, then arg in single quotes. */
static char *command(const char *prefix, const char *arg)
{
    char *cmd = malloc(strlen(prefix) + 4 * strlen(arg) + 3), *p = cmd;
    p = stpcpy(p, prefix);
    *p++ = '\'';
    for (; *arg; arg++)
        p = *arg == '\'' ? stpcpy(p, "'\\''") : (*p = *arg, p + 1);
    strcpy(p, "'");
    return cmd;
}

static void *probe(void *arg)
{
    int gen = (int)(intptr_t)((void **)arg)[0];
    char *cmd = command("ffprobe -v error -select_streams v:0 -count_packets "
                        "-show_entries stream=width,height,nb_read_packets:format=duration -of default=nw=1 ",
                        ((void **)arg)[1]);
    free(((void **)arg)[1]);
    free(arg);
    FrameInfo found = {0};
    double seconds = 0;
    char line[256];
    FILE *out = popen(cmd, "r");
    int ok = out != NULL;
    while (ok && fgets(line, sizeof line, out)) {
        sscanf(line, "width=%d", &found.width);
        sscanf(line, "height=%d", &found.height);
        sscanf(line, "nb_read_packets=%d", &found.frames);
        sscanf(line, "duration=%lf", &seconds);
    }
    ok = ok && pclose(out) == 0 && found.width > 0 && found.height > 0 && found.frames > 0 && seconds > 0;
    free(cmd);

    pthread_mutex_lock(&lock);
    if (gen == generation) {
        if (ok) {
            found.seconds = (float)seconds;
            info = found;
            duration_ms = (int64_t)(seconds * 1000);
            prepared = 1;
            set_position(0);
            post(MEDIA_PREPARED, 0, 0);
            post(MEDIA_BUFFERING_UPDATE, (int)duration_ms, 0); /* the whole source is readable */
        } else {
            post(MEDIA_ERROR, MEDIA_ERROR_UNKNOWN, MEDIA_ERROR_IO);
        }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

void IjkMediaPlayer_native_setup(void)
{
    pthread_mutex_lock(&lock);
    reset();
    pthread_mutex_unlock(&lock);
}

void Unity_Player_Init(void) { IjkMediaPlayer_native_setup(); }

int64_t IjkMediaPlayer_release(void)
{
    IjkMediaPlayer_native_setup();
    return 0;
}

int IjkMediaPlayer_setDataSourceAndHeaders(const char *path)
{
    if (!path)
        return -1;
    pthread_mutex_lock(&lock);
    free(source);
    source = strdup(path);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Probes the source on a worker thread; GetPlayerMessage then delivers prepared or error. */
void IjkMediaPlayer_prepareAsync(void)
{
    pthread_mutex_lock(&lock);
    void **arg = malloc(2 * sizeof(void *));
    arg[0] = (void *)(intptr_t)generation;
    arg[1] = strdup(source ? source : "");
    pthread_mutex_unlock(&lock);
    pthread_t worker;
    if (pthread_create(&worker, NULL, probe, arg) == 0)
        pthread_detach(worker);
}

int GetPlayerMessage(int32_t *message, int32_t *arg1, int32_t *arg2)
{
    pthread_mutex_lock(&lock);
    position();
    int got = queue_len > 0;
    int32_t *m = queue[queue_head];
    *message = got ? m[0] : 0;
    *arg1 = got ? m[1] : 0;
    *arg2 = got ? m[2] : 0;
    if (got) {
        queue_head = (queue_head + 1) % QUEUE_SIZE;
        queue_len--;
    }
    pthread_mutex_unlock(&lock);
    return got;
}

/* Starting at the end plays again from the beginning. */
void IjkMediaPlayer_start(void)
{
    pthread_mutex_lock(&lock);
    if (prepared) {
        int64_t pos = position();
        set_position(pos >= duration_ms ? 0 : pos);
        playing = 1;
    }
    pthread_mutex_unlock(&lock);
}

void IjkMediaPlayer_pause(void)
{
    pthread_mutex_lock(&lock);
    int64_t pos = position();
    playing = 0;
    set_position(pos);
    pthread_mutex_unlock(&lock);
}

void IjkMediaPlayer_stop(void)
{
    pthread_mutex_lock(&lock);
    playing = 0;
    set_position(0);
    pthread_mutex_unlock(&lock);
}

void IjkMediaPlayer_seekTo(int64_t msec)
{
    pthread_mutex_lock(&lock);
    if (prepared)
        set_position(msec < 0 ? 0 : msec > duration_ms ? duration_ms : msec);
    pthread_mutex_unlock(&lock);
}

int IjkMediaPlayer_isPlaying(void)
{
    pthread_mutex_lock(&lock);
    position();
    int result = playing;
    pthread_mutex_unlock(&lock);
    return result;
}

int64_t IjkMediaPlayer_getCurrentPosition(void)
{
    pthread_mutex_lock(&lock);
    int64_t pos = position();
    pthread_mutex_unlock(&lock);
    return pos;
}

int64_t IjkMediaPlayer_getDuration(void)
{
    pthread_mutex_lock(&lock);
    int64_t result = duration_ms;
    pthread_mutex_unlock(&lock);
    return result;
}

/* ---- frames of the open video, for the transcode ---- */

FrameInfo *UnityGetUnityFrameInfo(void) { return &info; }

/* On the clock: position x fps. Stepping, while playing: the frame after the one the recorder took last,
   at most one past the last frame (ThreeDView.TranseCode drops the first frame it renders). */
int UnityGetCurrentFrameNumber(void)
{
    pthread_mutex_lock(&lock);
    int64_t pos = position();
    int frame = record_frame < 0 ? (duration_ms ? (int)(pos * info.frames / duration_ms) : 0)
              : !playing ? record_frame
              : record_frame < info.frames ? record_frame + 1 : info.frames + 1;
    pthread_mutex_unlock(&lock);
    return frame;
}

/* n >= 0: the recorder has taken frame n, the player steps one frame per recorded frame;
   -1: the player runs on the clock again. */
void UnitySetCurrentRecordFrameNumber(int n)
{
    pthread_mutex_lock(&lock);
    if ((n < 0) != (record_frame < 0))
        set_position(position());
    record_frame = n < 0 ? -1 : n;
    pthread_mutex_unlock(&lock);
}

/* ---- recorder ---- */

static FILE *recorder;
static size_t frame_size;

static int has_encoder(const char *name)
{
    char line[256];
    int found = 0;
    FILE *out = popen("ffmpeg -hide_banner -encoders 2>/dev/null", "r");
    while (out && fgets(line, sizeof line, out))
        found |= strstr(line, name) != NULL;
    if (out)
        pclose(out);
    return found;
}

/* Pipes raw RGB24 frames into ffmpeg, which writes the video to path. 0 on success. */
int StartRecord(const char *path, int width, int height, float frameRate, int bitRate)
{
    if (recorder || !path || width <= 0 || height <= 0 || frameRate <= 0)
        return -1;
    char prefix[256];
    /* Unity's raw texture data runs bottom-up: vflip makes the video upright. */
    snprintf(prefix, sizeof prefix,
             "ffmpeg -v error -y -f rawvideo -pix_fmt rgb24 -s %dx%d -r %f -i - -vf vflip -c:v %s -b:v %d "
             "-pix_fmt yuv420p ", width, height, frameRate, has_encoder(" libx264 ") ? "libx264" : "mpeg4", bitRate);
    char *cmd = command(prefix, path);
    recorder = popen(cmd, "w");
    free(cmd);
    frame_size = (size_t)width * height * 3;
    return recorder ? 0 : -1;
}

void RecordFrame(const void *data)
{
    if (!recorder)
        return;
    fwrite(data, 1, frame_size, recorder);
    pthread_mutex_lock(&lock);
    frames_written++;
    pthread_mutex_unlock(&lock);
}

/* Ends the input and waits for ffmpeg to finish the file. */
void StopRecord(void)
{
    if (recorder)
        pclose(recorder);
    recorder = NULL;
}
