/*
 * Stand-in for the two user32.dll calls Jalnetia.Core makes (GetForegroundWindow in
 * PeripheralService, MsgWaitForMultipleObjects in Rendering/MsgWaitForMultibleObjects.cs), for
 * Mono on a machine with no window system. Mono finds it as libuser32.so beside Jalnetia.Core.dll;
 * the build compiles it with gcc.
 *
 * MsgWaitForMultipleObjects waits on the handles through Mono's own wait (WaitHandle.Wait_internal,
 * reached through the embedding API), since the handles that SafeWaitHandle gives are Mono's. No
 * window messages ever arrive, so the result is a handle index, WAIT_TIMEOUT or WAIT_FAILED, never
 * nCount. SetForegroundWindow sets the window that GetForegroundWindow reports; none at first.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))
#define WAIT_FAILED 0xFFFFFFFFu

typedef void *(*GetCorlib)(void);
typedef void *(*ClassFromName)(void *, const char *, const char *);
typedef void *(*MethodFromName)(void *, const char *, int);
typedef void *(*RuntimeInvoke)(void *, void *, void **, void **);
typedef void *(*Unbox)(void *);

static void *volatile s_foreground;

EXPORT void *GetForegroundWindow(void) { return s_foreground; }

EXPORT int SetForegroundWindow(void *hwnd)
{
  s_foreground = hwnd;
  return 1;
}

EXPORT uint32_t MsgWaitForMultipleObjects(uint32_t count, void **handles, int waitAll, uint32_t milliseconds, uint32_t wakeMask)
{
  static void *wait;
  static RuntimeInvoke invoke;
  static Unbox unbox;
  int32_t n = (int32_t)count, timeout = (int32_t)milliseconds;
  uint8_t all = waitAll != 0;
  void *args[4], *exc = NULL, *result;

  if (!wait) {
    GetCorlib corlib = (GetCorlib)dlsym(RTLD_DEFAULT, "mono_get_corlib");
    ClassFromName classFromName = (ClassFromName)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    MethodFromName methodFromName = (MethodFromName)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    invoke = (RuntimeInvoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    unbox = (Unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!corlib || !classFromName || !methodFromName || !invoke || !unbox)
      return WAIT_FAILED;
    wait = methodFromName(classFromName(corlib(), "System.Threading", "WaitHandle"), "Wait_internal", 4);
    if (!wait)
      return WAIT_FAILED;
  }
  /* Wait_internal(IntPtr* handles, int numHandles, bool waitAll, int ms): the pointer goes as
   * itself, the value types by address. */
  args[0] = handles;
  args[1] = &n;
  args[2] = &all;
  args[3] = &timeout;
  result = invoke(wait, NULL, args, &exc);
  if (exc || !result)
    return WAIT_FAILED;
  return (uint32_t)*(int32_t *)unbox(result);
}
