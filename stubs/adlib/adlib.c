/* Stand-in of the native Tizen AdLib library ("adlib") that 002_TizenAdLib/src/AdProvider.cs
 * P/Invokes. It serves no real ads: it keeps the library state in memory (init flag, targeting
 * preferences, a small table of banners, one interstitial) and calls the registered listener
 * callbacks synchronously from within the load and show calls, so every load fills at once. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* ErrorType, as in Ad_ManagedPluginAPIs.cs. */
enum {
    ADLIB_AD_NO_ERROR = 0,
    ADLIB_AD_INTERNAL_ERROR = 1,
    ADLIB_AD_ADLIB_NOT_INITIALIZED = 2,
    ADLIB_AD_INVALID_AD_HANDLE = 3,
    ADLIB_AD_INVALID_PARAMETERS = 4,
    ADLIB_AD_INVALID_REQUEST = 5,
    ADLIB_AD_NETWORK_ERROR = 6,
    ADLIB_AD_NO_FILL_ERROR = 7
};

/* Response codes the wrapper's callback handlers understand. */
enum { RESP_LOADED = 1, RESP_FAILED = 2, RESP_OPENED = 3 /* banners: clicked */, RESP_CLOSED = 4 };

enum { BANNER_AD_SIZE_BIG = 10, BANNER_AD_SIZE_SMALL = 15 };
enum { BANNER_POS_MIN = 0, BANNER_POS_MAX = 6 };

typedef struct {
    void *handle;
    int responsecode;
    int error;
} Ad_PluginResponse;

/* Both banner and interstitial callbacks take the response by value (cdecl). */
typedef void (*Ad_PluginCallback)(Ad_PluginResponse response);

typedef struct {
    Ad_PluginCallback callback;
    Ad_PluginResponse response;
} Ad_PluginRequest;

#define MAX_BANNERS 16

typedef struct {
    int used;
    void *handle;
    void *window;
    int size;
    int position;
    int x, y;
    int visible;
    int auto_refresh;
    int refresh_seconds;
    int loaded;
    Ad_PluginCallback callback;
} Banner;

typedef struct {
    int added;
    void *window;
    int loaded;
    Ad_PluginCallback callback;
} Interstitial;

typedef struct {
    int age;
    int gender;
    char *dob, *location, *income, *education, *ethnicity, *postal_code, *area_code, *interests;
} Prefs;

static int initialized;
static char *site_id;
static Prefs prefs = { .age = -1, .gender = -1 };
static Banner banners[MAX_BANNERS];
static uintptr_t next_handle = 1;   /* handles are never reused, so stale ones stay invalid */
static Interstitial interstitial;
/* The interstitial's handle, reported in its callbacks: the address of its state. */
#define INTERSTITIAL_HANDLE ((void *)&interstitial)

static char *copy_string(const char *s) { return s ? strdup(s) : NULL; }

static void set_string(char **field, const char *value)
{
    if (!initialized) return;   /* the setters return nothing, so before init they are ignored */
    free(*field);
    *field = copy_string(value);
}

static void clear_prefs(void)
{
    char **strings[] = { &prefs.dob, &prefs.location, &prefs.income, &prefs.education,
                         &prefs.ethnicity, &prefs.postal_code, &prefs.area_code, &prefs.interests };
    for (size_t i = 0; i < sizeof strings / sizeof strings[0]; i++) {
        free(*strings[i]);
        *strings[i] = NULL;
    }
    prefs.age = -1;
    prefs.gender = -1;
}

static Banner *find_banner(void *handle)
{
    if (handle == NULL) return NULL;
    for (int i = 0; i < MAX_BANNERS; i++)
        if (banners[i].used && banners[i].handle == handle) return &banners[i];
    return NULL;
}

static void notify(Ad_PluginCallback callback, void *handle, int responsecode, int error)
{
    if (callback == NULL) return;
    Ad_PluginResponse response = { handle, responsecode, error };
    callback(response);
}

/* ---- library ---- */

int init_adlib(const char *siteId, const char *js_namespace, const char *src_url, const char *conf_str)
{
    (void)js_namespace; (void)src_url; (void)conf_str;
    if (siteId == NULL || siteId[0] == '\0') return ADLIB_AD_INVALID_PARAMETERS;
    if (initialized) return ADLIB_AD_NO_ERROR;   /* a second init keeps the existing state */
    site_id = copy_string(siteId);
    initialized = 1;
    return ADLIB_AD_NO_ERROR;
}

int deinit_adlib(void)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    memset(banners, 0, sizeof banners);
    memset(&interstitial, 0, sizeof interstitial);
    clear_prefs();
    free(site_id);
    site_id = NULL;
    initialized = 0;
    return ADLIB_AD_NO_ERROR;
}

/* ---- targeting preferences ---- */

void adlib_set_age_pref(int age) { if (initialized) prefs.age = age; }
void adlib_set_gender_pref(int gender) { if (initialized) prefs.gender = gender; }
void adlib_set_dob_pref(const char *dob) { set_string(&prefs.dob, dob); }
void adlib_set_location_pref(const char *location) { set_string(&prefs.location, location); }
void adlib_set_income_pref(const char *income) { set_string(&prefs.income, income); }
void adlib_set_education_pref(const char *education) { set_string(&prefs.education, education); }
void adlib_set_ethnicity_pref(const char *ethnicity) { set_string(&prefs.ethnicity, ethnicity); }
void adlib_set_postal_code_pref(const char *postalcode) { set_string(&prefs.postal_code, postalcode); }
void adlib_set_area_code_pref(const char *areacode) { set_string(&prefs.area_code, areacode); }
void adlib_set_interests_pref(const char *interests) { set_string(&prefs.interests, interests); }

/* ---- banners ---- */

void banner_adview_add(int size, void *window, Ad_PluginResponse *response)
{
    if (response == NULL) return;
    response->handle = NULL;
    response->responsecode = 0;
    if (!initialized) { response->error = ADLIB_AD_ADLIB_NOT_INITIALIZED; return; }
    if (window == NULL || (size != BANNER_AD_SIZE_BIG && size != BANNER_AD_SIZE_SMALL)) {
        response->error = ADLIB_AD_INVALID_PARAMETERS;
        return;
    }
    for (int i = 0; i < MAX_BANNERS; i++) {
        if (banners[i].used) continue;
        Banner *b = &banners[i];
        memset(b, 0, sizeof *b);
        b->used = 1;
        b->handle = (void *)next_handle++;
        b->window = window;
        b->size = size;
        b->visible = 1;
        response->handle = b->handle;
        response->error = ADLIB_AD_NO_ERROR;
        return;
    }
    response->error = ADLIB_AD_INTERNAL_ERROR;   /* table full */
}

/* Finds the banner for a call, or gives the error the call should answer. */
static int get_banner(void *handle, Banner **b)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    *b = find_banner(handle);
    return *b ? ADLIB_AD_NO_ERROR : ADLIB_AD_INVALID_AD_HANDLE;
}

int banner_ad_setListener(void *handle, Ad_PluginRequest *req)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    if (req == NULL || req->callback == NULL) return ADLIB_AD_INVALID_PARAMETERS;
    b->callback = req->callback;   /* the request itself only lives for this call */
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_load(void *handle)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    b->loaded = 1;
    notify(b->callback, b->handle, RESP_LOADED, ADLIB_AD_NO_ERROR);
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_setvisibility(void *handle, int value)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    b->visible = value != 0;
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_enable_auto_refresh(void *handle, int value)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    b->auto_refresh = value != 0;
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_set_refresh_duration(void *handle, int duration)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    if (duration <= 0) return ADLIB_AD_INVALID_PARAMETERS;
    b->refresh_seconds = duration;
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_ad_set_position(void *handle, int pos)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    if (pos < BANNER_POS_MIN || pos > BANNER_POS_MAX) return ADLIB_AD_INVALID_PARAMETERS;
    b->position = pos;
    return ADLIB_AD_NO_ERROR;
}

int banner_adview_ad_move(void *handle, int x_pos, int y_pos)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    b->x = x_pos;
    b->y = y_pos;
    return ADLIB_AD_NO_ERROR;
}

int banner_ad_destroy(void *handle)
{
    Banner *b;
    int err = get_banner(handle, &b);
    if (err) return err;
    memset(b, 0, sizeof *b);
    return ADLIB_AD_NO_ERROR;
}

/* ---- the interstitial ---- */

int interstitial_adview_add(void *window)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    if (window == NULL) return ADLIB_AD_INVALID_PARAMETERS;
    interstitial.added = 1;
    interstitial.window = window;
    interstitial.loaded = 0;
    return ADLIB_AD_NO_ERROR;
}

int interstitial_ad_setListener(Ad_PluginRequest *req)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    if (req == NULL || req->callback == NULL) return ADLIB_AD_INVALID_PARAMETERS;
    interstitial.callback = req->callback;
    return ADLIB_AD_NO_ERROR;
}

int interstitial_adview_load(void)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    if (!interstitial.added) return ADLIB_AD_INVALID_REQUEST;
    interstitial.loaded = 1;
    notify(interstitial.callback, INTERSTITIAL_HANDLE, RESP_LOADED, ADLIB_AD_NO_ERROR);
    return ADLIB_AD_NO_ERROR;
}

int interstitial_adview_show(void)
{
    if (!initialized) return ADLIB_AD_ADLIB_NOT_INITIALIZED;
    if (!interstitial.added) return ADLIB_AD_INVALID_REQUEST;
    Ad_PluginCallback callback = interstitial.callback;
    if (!interstitial.loaded) {
        notify(callback, INTERSTITIAL_HANDLE, RESP_FAILED, ADLIB_AD_NO_FILL_ERROR);
        return ADLIB_AD_NO_FILL_ERROR;
    }
    interstitial.loaded = 0;   /* a shown ad is used up; the next show needs another load */
    notify(callback, INTERSTITIAL_HANDLE, RESP_OPENED, ADLIB_AD_NO_ERROR);
    notify(callback, INTERSTITIAL_HANDLE, RESP_CLOSED, ADLIB_AD_NO_ERROR);
    return ADLIB_AD_NO_ERROR;
}
