/*
 * Stand-in for ole32.dll's CoCreateInstance, which Mono on Linux calls to make a COM object
 * (WindowsFirewall's firewall objects) and does not have. Built as libole32.so and given by
 * LD_PRELOAD. Mono aborts the process when that creation fails, so every class answers with one
 * plain object that has IUnknown alone: the launcher's cast to the firewall interface fails, and
 * WindowsFirewall logs it as it logs any failure.
 */
#include <stdint.h>
#include <string.h>

#define E_NOINTERFACE ((int32_t)0x80004002u)

typedef struct unknown { void **vtbl; uint32_t refs; } unknown;

static const unsigned char IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int32_t QueryInterface(unknown *self, const void *iid, void **obj)
{
    if (memcmp(iid, IID_IUnknown, sizeof IID_IUnknown) == 0)
    {
        ++self->refs;
        *obj = self;
        return 0;
    }
    *obj = 0;
    return E_NOINTERFACE;
}

static uint32_t AddRef(unknown *self) { return ++self->refs; }
static uint32_t Release(unknown *self) { return --self->refs; }

static void *unknown_vtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };
static unknown the_object = { unknown_vtbl, 1 };

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **obj)
{
    return QueryInterface(&the_object, iid, obj);
}
