/*
 * Stand-in for WebKit.dll, the native WebKit HTML-to-PDF renderer that the
 * tester calls through DllImport (src/WebKitPDFTester_Net_Worker/WebKitPDF.cs).
 * It reads a local page, keeps its text (tags dropped, white space collapsed)
 * and writes that text as a one-page PDF or as a XAML page in a ZIP package.
 * It leaves out layout, styles, images, scripts and the network, and it
 * validates no licence: WKPDFInitialize always refuses.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define LINE_WIDTH 90

typedef unsigned short wchar16;
typedef struct { unsigned char *data; size_t len, cap; } Buffer;

static void put(Buffer *b, const void *data, size_t n)
{
    if (b->len + n > b->cap) {
        b->cap = (b->len + n) * 2;
        b->data = realloc(b->data, b->cap);
    }
    memcpy(b->data + b->len, data, n);
    b->len += n;
}

static void put_format(Buffer *b, const char *format, ...)
{
    char text[256];
    va_list args;
    va_start(args, format);
    put(b, text, vsnprintf(text, sizeof text, format, args));
    va_end(args);
}

static void put_le(Buffer *b, unsigned value, int bytes)
{
    for (; bytes > 0; bytes--, value >>= 8)
        put(b, &(unsigned char){ value & 0xFF }, 1);
}

/* UTF-16 string from .NET to a UTF-8 string (free it). */
static char *to_utf8(const wchar16 *s)
{
    Buffer b = { 0 };
    for (; s && *s; s++) {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        int n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4, i;
        unsigned char u[4];
        for (i = n - 1; i > 0; i--, c >>= 6) u[i] = 0x80 | (c & 0x3F);
        u[0] = n == 1 ? c : (0xF00 >> n) | c;
        put(&b, u, n);
    }
    put(&b, "", 1);
    return (char *)b.data;
}

static int write_file(void *fileName, const Buffer *b)
{
    char *name = to_utf8(fileName);
    FILE *f = fopen(name, "wb");
    int result = f == NULL || fwrite(b->data, 1, b->len, f) != b->len;
    if (f != NULL && fclose(f) != 0) result = 1;
    if (result) remove(name);
    free(name);
    return result;
}

/* The next line of at most LINE_WIDTH characters of text, broken at a space; -1 at the end. */
static int next_line(const char **text, const char **line)
{
    const char *s = *text, *end;
    size_t n = strlen(s);
    if (n == 0) return -1;
    end = s + (n < LINE_WIDTH ? n : LINE_WIDTH);
    if (n > LINE_WIDTH) {
        const char *space = end;
        while (space > s && *space != ' ') space--;
        if (space > s) end = space;
    }
    *line = s;
    *text = *end == ' ' ? end + 1 : end;
    return (int)(end - s);
}

/* Puts n characters of s, escaped for a PDF string (by a backslash) or for XML (by an entity). */
static void put_escaped(Buffer *b, const char *s, int n, int xml)
{
    for (; n > 0; s++, n--) {
        if (xml && *s == '&') put(b, "&amp;", 5);
        else if (xml && *s == '<') put(b, "&lt;", 4);
        else if (xml && *s == '>') put(b, "&gt;", 4);
        else {
            if (!xml && (*s == '\\' || *s == '(' || *s == ')')) put(b, "\\", 1);
            put(b, s, 1);
        }
    }
}

static void make_pdf(Buffer *pdf, const char *text)
{
    Buffer content = { 0 };
    const char *line;
    long offsets[6];
    int n, i;

    put_format(&content, "BT /F1 10 Tf 12 TL 40 800 Td\n");
    while ((n = next_line(&text, &line)) >= 0) {
        put(&content, "(", 1);
        put_escaped(&content, line, n, 0);
        put_format(&content, ") Tj T*\n");
    }
    put_format(&content, "ET\n");

    put_format(pdf, "%%PDF-1.4\n");
    const char *objects[] = {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
    };
    for (i = 0; i < 4; i++) {
        offsets[i + 1] = (long)pdf->len;
        put_format(pdf, "%d 0 obj\n%s\nendobj\n", i + 1, objects[i]);
    }
    offsets[5] = (long)pdf->len;
    put_format(pdf, "5 0 obj\n<< /Length %lu >>\nstream\n", (unsigned long)content.len);
    put(pdf, content.data, content.len);
    put_format(pdf, "endstream\nendobj\n");
    long xref = (long)pdf->len;
    put_format(pdf, "xref\n0 6\n0000000000 65535 f \n");
    for (i = 1; i <= 5; i++) put_format(pdf, "%010ld 00000 n \n", offsets[i]);
    put_format(pdf, "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", xref);
    free(content.data);
}

static unsigned crc32(const unsigned char *data, size_t n)
{
    unsigned crc = 0xFFFFFFFF;
    while (n--) {
        crc ^= *data++;
        for (int k = 0; k < 8; k++) crc = crc >> 1 ^ (0xEDB88320 & -(crc & 1));
    }
    return ~crc;
}

/* The page as a XAML page, stored in a ZIP package of one entry. */
static void make_xaml_zip(Buffer *zip, const char *text)
{
    static const char name[] = "Page1.xaml";
    Buffer xaml = { 0 };
    const char *line;
    int n, i;

    put_format(&xaml, "<Page xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">\n<StackPanel>\n");
    while ((n = next_line(&text, &line)) >= 0) {
        put_format(&xaml, "<TextBlock>");
        put_escaped(&xaml, line, n, 1);
        put_format(&xaml, "</TextBlock>\n");
    }
    put_format(&xaml, "</StackPanel>\n</Page>\n");

    unsigned crc = crc32(xaml.data, xaml.len), size = (unsigned)xaml.len;
    for (i = 0; i < 2; i++) {   /* local file header, then central directory header */
        put_le(zip, i ? 0x02014B50 : 0x04034B50, 4);
        if (i) put_le(zip, 20, 2);
        put_le(zip, 20, 2);            /* version needed */
        put_le(zip, 0, 2);             /* flags */
        put_le(zip, 0, 2);             /* stored */
        put_le(zip, 0x210000, 4);      /* time and date: 1980-01-01 */
        put_le(zip, crc, 4);
        put_le(zip, size, 4);
        put_le(zip, size, 4);
        put_le(zip, sizeof name - 1, 2);
        put_le(zip, 0, 2);             /* extra field */
        if (i) put_le(zip, 0, 14);     /* comment, disk, attributes, offset */
        put(zip, name, sizeof name - 1);
        if (!i) put(zip, xaml.data, xaml.len);
    }
    unsigned directory = 30 + sizeof name - 1 + size;
    put_le(zip, 0x06054B50, 4);
    put_le(zip, 0, 4);
    put_le(zip, 1, 2);
    put_le(zip, 1, 2);
    put_le(zip, 46 + sizeof name - 1, 4);
    put_le(zip, directory, 4);
    put_le(zip, 0, 2);
    free(xaml.data);
}

/* IStream::Write, slot 4 of its vtable after IUnknown's three. */
static int write_stream(void *stream, const Buffer *b)
{
    typedef int (*WriteMethod)(void *self, const void *pv, unsigned cb, unsigned *pcbWritten);
    unsigned written = 0;
    int hr = ((WriteMethod)(*(void ***)stream)[4])(stream, b->data, (unsigned)b->len, &written);
    return hr != 0 || written != b->len;
}

int WKPDFInitialize(const wchar16 *license, const wchar16 *key)
{
    (void)license; (void)key;
    return 1;   /* no licence can be validated here */
}

int WKPDFTerminate(void)
{
    return 0;
}

int WKPDFOpenURL(const wchar16 *url, void **context, int pageRenderingOptions, int isJavaScriptEnabled)
{
    char *path = to_utf8(url), *p = path, *d;
    Buffer page = { 0 }, text = { 0 };
    FILE *f;
    (void)pageRenderingOptions; (void)isJavaScriptEnabled;

    *context = NULL;
    if (strncmp(p, "file://", 7) == 0) {
        p += 7;
        for (d = p; *p; d++, p++) {     /* %XX escapes */
            unsigned c;
            if (*p == '%' && sscanf(p + 1, "%2x", &c) == 1) { *d = (char)c; p += 2; }
            else *d = *p;
        }
        *d = 0;
        p = path + 7;
    } else if (strstr(p, "://") != NULL) {
        free(path);
        return 1;
    }
    f = fopen(p, "rb");
    free(path);
    if (f == NULL) return 1;
    char chunk[4096];
    size_t n;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) put(&page, chunk, n);
    fclose(f);
    put(&page, "", 1);

    int inTag = 0, space = 0;
    for (p = (char *)page.data; *p; p++) {
        if (*p == '<') inTag = 1;
        else if (*p == '>' && inTag) { inTag = 0; space = 1; }
        else if (inTag) continue;
        else if (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') space = 1;
        else {
            if (space && text.len > 0) put(&text, " ", 1);
            space = 0;
            put(&text, p, 1);
        }
    }
    put(&text, "", 1);
    free(page.data);
    *context = text.data;
    return 0;
}

int WKPDFCloseContext(void *context)
{
    free(context);
    return 0;
}

/* Makes the page's PDF or XAML package and hands it to write, with its target. */
static int save(void (*make)(Buffer *, const char *), void *context, int (*write)(void *, const Buffer *), void *target)
{
    Buffer b = { 0 };
    make(&b, context);
    int result = write(target, &b);
    free(b.data);
    return result;
}

/* IPDFCreactiveX::LoadPDF(bytes, count), slot 5 of its vtable (after SetLicenseKey and Save). */
static int write_control(void *pdfControl, const Buffer *b)
{
    typedef int (*LoadPDFMethod)(void *self, const unsigned char *data, int count);
    return ((LoadPDFMethod)(*(void ***)pdfControl)[5])(pdfControl, b->data, (int)b->len) != 0;
}

int WKPDFSaveToFile(const wchar16 *fileName, void *context)
{
    return save(make_pdf, context, write_file, (void *)fileName);
}

int WKPDFSaveToXAMLFile(const wchar16 *fileName, void *context)
{
    return save(make_xaml_zip, context, write_file, (void *)fileName);
}

int WKPDFSaveToStream(void *stream, void *context)
{
    return save(make_pdf, context, write_stream, stream);
}

int WKPDFSaveToXAMLStream(void *stream, void *context)
{
    return save(make_xaml_zip, context, write_stream, stream);
}

int WKPDFSaveToPDFCreactiveX(void *pdfControl, void *context)
{
    return save(make_pdf, context, write_control, pdfControl);
}
