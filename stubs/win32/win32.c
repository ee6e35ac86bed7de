/*
 * Stand-in for the Windows host's calls that Notifier makes (user32.dll, Gdi32.dll, winmm.dll),
 * for Mono on Linux, where Windows is not there; Up2Date.dll.config maps those DLLs to this
 * library. ShowWindow shows the form through Mono's runtime, CreateRoundRectRgn makes a
 * libgdiplus region, SetWindowPos and sndPlaySoundW succeed without doing anything (the form is
 * TopMost already, and there is no sound device).
 */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

int GdipCreatePath(int fillMode, void **path);
int GdipAddPathArcI(void *path, int x, int y, int width, int height, float startAngle, float sweepAngle);
int GdipClosePathFigure(void *path);
int GdipCreateRegionPath(void *path, void **region);
int GdipDeletePath(void *path);

/* Runs Control.FromHandle(hWnd).Show() */
int ShowWindow(void *hWnd, int nCmdShow)
{
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    MonoClass *control;
    MonoMethod *fromHandle, *show;
    MonoObject *form, *exc = NULL;
    void *args[1];

    if (image == NULL)
        return 0;
    control = mono_class_from_name(image, "System.Windows.Forms", "Control");
    fromHandle = mono_class_get_method_from_name(control, "FromHandle", 1);
    show = mono_class_get_method_from_name(control, "Show", 0);
    args[0] = &hWnd;
    form = mono_runtime_invoke(fromHandle, NULL, args, &exc);
    if (form == NULL || exc != NULL)
        return 0;
    mono_runtime_invoke(show, form, NULL, &exc);
    return exc == NULL;
}

/* A region of four corner arcs joined by straight sides. */
void *CreateRoundRectRgn(int left, int top, int right, int bottom, int width, int height)
{
    void *path = NULL, *region = NULL;

    if (GdipCreatePath(0, &path) != 0)
        return NULL;
    GdipAddPathArcI(path, left, top, width, height, 180, 90);
    GdipAddPathArcI(path, right - width, top, width, height, 270, 90);
    GdipAddPathArcI(path, right - width, bottom - height, width, height, 0, 90);
    GdipAddPathArcI(path, left, bottom - height, width, height, 90, 90);
    GdipClosePathFigure(path);
    GdipCreateRegionPath(path, &region);
    GdipDeletePath(path);
    return region;
}

int SetWindowPos(int hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    return 1;
}

int sndPlaySoundW(const void *sound, unsigned int flags)
{
    return 1;
}
