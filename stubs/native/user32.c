/* Stand-in for the Windows user32.dll functions that the program imports (WindowsMessageBox.cs, WinApi.cs).
 * Built by gcc into libuser32.so, which Mono loads for "user32.dll" from the assemblies' folder.
 * One stand-in main window (class "UnityWndClass", the size of the screen); message boxes print their
 * caption and text and return the answer queued with the `answer` command, which the managed side hands
 * in through StandIn_SetHost (stubs/StandIn/NativeHost.cs). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef void *HWND;
typedef int BOOL;
typedef uint16_t WCHAR;
typedef struct { int32_t left, top, right, bottom; } RECT;

#define MAIN_WINDOW ((HWND)(intptr_t)0x10010)
#define SCREEN_WIDTH 1920
#define SCREEN_HEIGHT 1080

#define WS_BORDER 0x00800000u
#define WS_DLGFRAME 0x00400000u
#define WS_CAPTION (WS_BORDER | WS_DLGFRAME)
#define WS_THICKFRAME 0x00040000u
#define WS_POPUP 0x80000000u
#define WS_VISIBLE 0x10000000u
#define WS_CLIPSIBLINGS 0x04000000u
#define WS_DISABLED 0x08000000u
#define SWP_NOSIZE 0x0001u
#define SWP_NOMOVE 0x0002u
#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)

/* Managed callbacks: print a line (level 0: what a user sees, 1: an error of the run), and the next
 * queued answer as a dialog result code (IDOK 1, IDCANCEL 2, IDYES 6, IDNO 7; 0 when none is queued). */
typedef void (*print_fn)(int level, const char *line);
typedef int (*answer_fn)(void);
static print_fn host_print;
static answer_fn host_answer;

void StandIn_SetHost(print_fn print, answer_fn answer)
{
    host_print = print;
    host_answer = answer;
}

static void print_line(int level, const char *line)
{
    if (host_print)
        host_print(level, line);
    else
    {
        printf("%s%s\n", level ? "error: " : "", line);
        fflush(stdout);
    }
}

/* UTF-16 (as Mono marshals CharSet.Unicode strings) to UTF-8; NULL reads as "". */
static void to_utf8(const WCHAR *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 5 < size; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

/* The title of the stand-in main window: kept, and printed as a user would see it on the window. */
static char main_window_title[1024];

BOOL SetWindowTextW(HWND window, const WCHAR *text)
{
    static char line[sizeof main_window_title + 16];
    if (window != MAIN_WINDOW)
        return 0;
    to_utf8(text, main_window_title, sizeof main_window_title);
    snprintf(line, sizeof line, "Window title: %s", main_window_title);
    print_line(0, line);
    return 1;
}

/* The buttons of each MB_ button set (type & 0xF), in their order on the box; 0 ends a set. */
static const int buttons[6][4] = {
    {1, 0},       /* MB_OK */
    {1, 2, 0},    /* MB_OKCANCEL */
    {3, 4, 5, 0}, /* MB_ABORTRETRYIGNORE */
    {6, 7, 2, 0}, /* MB_YESNOCANCEL */
    {6, 7, 0},    /* MB_YESNO */
    {4, 2, 0},    /* MB_RETRYCANCEL */
};

int MessageBoxW(HWND owner, const WCHAR *text, const WCHAR *caption, unsigned type)
{
    static char line[8192];
    (void)owner;
    to_utf8(caption, line + 12, sizeof line - 12);
    memcpy(line, "MessageBox: ", 12);
    print_line(0, line);
    to_utf8(text, line, sizeof line);
    print_line(0, line);

    const int *set = buttons[(type & 0xF) < 6 ? type & 0xF : 0];
    int count = 0, def = (type >> 8) & 0xF;
    while (set[count])
        count++;
    int answer = host_answer ? host_answer() : 0;
    if (answer == 0)
        return set[def < count ? def : 0];
    for (int i = 0; i < count; i++)
        if (set[i] == answer)
            return answer;
    /* Escape closes a box without a Cancel button only when it is a plain OK box. */
    if (answer == 2 && count == 1)
        return 1;
    snprintf(line, sizeof line, "the queued answer (result %d) is not a button of this message box", answer);
    print_line(1, line);
    return set[def < count ? def : 0];
}

static struct
{
    RECT rect;
    uint32_t style, exstyle;
} main_window = {{0, 0, SCREEN_WIDTH, SCREEN_HEIGHT}, WS_POPUP | WS_VISIBLE | WS_CLIPSIBLINGS, 0};
static HWND foreground = MAIN_WINDOW;

static int same(const WCHAR *s, const char *ascii)
{
    for (; *s && *ascii; s++, ascii++)
        if (*s != (WCHAR)*ascii)
            return 0;
    return *s == 0 && *ascii == 0;
}

HWND FindWindowW(const WCHAR *class_name, const WCHAR *window_name)
{
    (void)window_name;
    return class_name && same(class_name, "UnityWndClass") ? MAIN_WINDOW : NULL;
}

BOOL AdjustWindowRectEx(RECT *rect, uint32_t style, BOOL menu, uint32_t exstyle)
{
    int frame = (style & WS_THICKFRAME) ? 8 : (style & WS_DLGFRAME) ? 3 : (style & WS_BORDER) ? 1 : 0;
    int caption = (style & WS_CAPTION) == WS_CAPTION ? 23 : 0;
    (void)exstyle;
    rect->left -= frame;
    rect->right += frame;
    rect->top -= frame + caption + (menu ? 20 : 0);
    rect->bottom += frame;
    return 1;
}

BOOL GetWindowRect(HWND window, RECT *rect)
{
    if (window != MAIN_WINDOW)
        return 0;
    *rect = main_window.rect;
    return 1;
}

BOOL GetClientRect(HWND window, RECT *rect)
{
    RECT border = {0, 0, 0, 0};
    if (window != MAIN_WINDOW)
        return 0;
    AdjustWindowRectEx(&border, main_window.style, 0, main_window.exstyle);
    rect->left = rect->top = 0;
    rect->right = main_window.rect.right - main_window.rect.left - (border.right - border.left);
    rect->bottom = main_window.rect.bottom - main_window.rect.top - (border.bottom - border.top);
    return 1;
}

BOOL SetWindowPos(HWND window, HWND after, int x, int y, int cx, int cy, unsigned flags)
{
    (void)after;
    if (window != MAIN_WINDOW)
        return 0;
    RECT *r = &main_window.rect;
    int width = r->right - r->left, height = r->bottom - r->top;
    if (!(flags & SWP_NOMOVE))
    {
        r->left = x;
        r->top = y;
    }
    if (!(flags & SWP_NOSIZE))
    {
        width = cx;
        height = cy;
    }
    r->right = r->left + width;
    r->bottom = r->top + height;
    return 1;
}

int32_t GetWindowLongW(HWND window, int index)
{
    if (window != MAIN_WINDOW)
        return 0;
    return (int32_t)(index == GWL_STYLE ? main_window.style : index == GWL_EXSTYLE ? main_window.exstyle : 0);
}

int32_t SetWindowLongW(HWND window, int index, int32_t value)
{
    int32_t old = GetWindowLongW(window, index);
    if (window != MAIN_WINDOW)
        return 0;
    if (index == GWL_STYLE)
        main_window.style = (uint32_t)value;
    else if (index == GWL_EXSTYLE)
        main_window.exstyle = (uint32_t)value;
    return old;
}

/* Returns nonzero when the window was disabled before the call. */
BOOL EnableWindow(HWND window, BOOL enable)
{
    if (window != MAIN_WINDOW)
        return 0;
    BOOL was_disabled = (main_window.style & WS_DISABLED) != 0;
    main_window.style = enable ? main_window.style & ~WS_DISABLED : main_window.style | WS_DISABLED;
    return was_disabled;
}

BOOL SetForegroundWindow(HWND window)
{
    if (window != MAIN_WINDOW)
        return 0;
    foreground = window;
    return 1;
}

HWND GetForegroundWindow(void)
{
    return foreground;
}

BOOL AllowSetForegroundWindow(uint32_t process_id)
{
    (void)process_id;
    return 1;
}

unsigned GetDpiForSystem(void)
{
    return 96;
}
