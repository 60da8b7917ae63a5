/*
 * Stand-in for the maker's native PDF engine that is not in this repository:
 *   CIPFile.dll   (page count, page size, page rendering, PDF/A check),
 *   pgd_file.dll  (PgdFileEntry: plug-in table, split, merge, save),
 *   CSECUPDF.dll  (SecurityGetPermitValue),
 * and the Windows memory and display calls the PDF kernel makes (kernel32 GlobalAlloc,
 * GlobalLock, GlobalUnlock, GlobalFree, RtlMoveMemory; user32 GetDesktopWindow, GetDC, ReleaseDC;
 * gdi32 GetDeviceCaps). TELDANEX.Raku2.dll.config maps those DLL names to this library under Mono.
 *
 * It answers from its input: page count, page sizes, creator, encryption and the PDF/A claim are
 * read from the PDF file itself (plain objects and Flate-compressed object streams). A page is
 * rendered as a blank white page of the size and depth asked, as a bottom-up DIB with rows padded
 * to 4 bytes; no text.
 * A saved page is a blank one-page PDF of the page's size, with an empty image of the pixel size, depth and
 * colour of the page's first image.
 * Not done: an encrypted PDF with only an owner password is reported as needing an open password.
 *
 * The kernel was written for 32-bit Windows and casts pointers to int: GlobalAlloc hands out
 * addresses below 2 GiB.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <pthread.h>
#include <sys/mman.h>
#include <zlib.h>

/* ---------------------------------------------------------------- memory (kernel32) */

#define LOW_START 0x10000000UL
#define LOW_END 0x7fff0000UL
#define MAP_STEP 0x10000UL

static pthread_mutex_t mem_lock = PTHREAD_MUTEX_INITIALIZER;
static uintptr_t mem_hint = LOW_START;

void *GlobalAlloc(unsigned int flags, int bytes)
{
    size_t len = ((size_t)(bytes < 0 ? 0 : bytes) + 16 + MAP_STEP - 1) & ~(MAP_STEP - 1);
    void *found = NULL;
    (void)flags;
    pthread_mutex_lock(&mem_lock);
    for (int tries = 0; tries < 4096 && found == NULL; tries++) {
        if (mem_hint + len >= LOW_END)
            mem_hint = LOW_START;
#ifdef MAP_FIXED_NOREPLACE
        int fixed = MAP_FIXED_NOREPLACE;
#else
        int fixed = 0;
#endif
        void *p = mmap((void *)mem_hint, len, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | fixed, -1, 0);
        if (p != MAP_FAILED && (uintptr_t)p + len < LOW_END) {
            found = p;
            mem_hint = (uintptr_t)p + len;
        } else {
            if (p != MAP_FAILED)
                munmap(p, len);
            mem_hint += len;
        }
    }
    pthread_mutex_unlock(&mem_lock);
    if (found == NULL)
        return NULL;
    *(size_t *)found = len;
    return (char *)found + 16;
}

void *GlobalFree(void *h)
{
    if (h != NULL) {
        char *base = (char *)h - 16;
        munmap(base, *(size_t *)base);
    }
    return NULL;
}

void *GlobalLock(void *h) { return h; }
int GlobalUnlock(void *h) { (void)h; return 0; }
void RtlMoveMemory(void *dst, const void *src, int n) { memmove(dst, src, (size_t)n); }

/* ---------------------------------------------------------------- display (user32, gdi32) */

void *GetDesktopWindow(void) { return (void *)1; }
void *GetDC(void *hwnd) { (void)hwnd; return (void *)1; }
int ReleaseDC(void *hwnd, void *hdc) { (void)hwnd; (void)hdc; return 1; }
int GetDeviceCaps(void *hdc, int index) { (void)hdc; return (index == 88 || index == 90) ? 96 : 0; }

/* ---------------------------------------------------------------- PDF reading */

typedef struct {
    double w, h;          /* MediaBox, points */
    int images;           /* image XObjects on the page */
    int imgBits, imgColor, imgDpi, imgWidth, imgHeight; /* of the first image */
} pdf_page;

typedef struct {
    char *buf;
    size_t len;
    const char **obj;     /* object number -> text after "obj" (last definition) */
    int nobj;
    const char *trailer;  /* trailer dictionary */
    pdf_page *pages;
    int npages, cap;
} pdf_doc;

static int is_ws(char c) { return c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == 0; }
static int is_delim(char c) { return strchr("()<>[]{}/%", c) != NULL && c != 0; }

static const char *skip_ws(const pdf_doc *d, const char *p)
{
    const char *end = d->buf + d->len;
    while (p < end) {
        if (*p == '%') {
            while (p < end && *p != '\n' && *p != '\r')
                p++;
        } else if (is_ws(*p)) {
            p++;
        } else {
            break;
        }
    }
    return p;
}

/* Skips one object (number, name, string, array, dictionary, reference or keyword). */
static const char *skip_value(const pdf_doc *d, const char *p)
{
    const char *end = d->buf + d->len;
    p = skip_ws(d, p);
    if (p >= end)
        return end;
    if (p[0] == '<' && p + 1 < end && p[1] == '<') {
        p += 2;
        for (;;) {
            p = skip_ws(d, p);
            if (p >= end)
                return end;
            if (p[0] == '>' && p + 1 < end && p[1] == '>')
                return p + 2;
            p = skip_value(d, p);
        }
    }
    if (*p == '[') {
        p++;
        for (;;) {
            p = skip_ws(d, p);
            if (p >= end)
                return end;
            if (*p == ']')
                return p + 1;
            p = skip_value(d, p);
        }
    }
    if (*p == '(') {
        int depth = 0;
        for (; p < end; p++) {
            if (*p == '\\')
                p++;
            else if (*p == '(')
                depth++;
            else if (*p == ')' && --depth == 0)
                return p + 1;
        }
        return end;
    }
    if (*p == '<') {
        while (p < end && *p != '>')
            p++;
        return p < end ? p + 1 : end;
    }
    if (*p == '/')
        p++;
    else if (*p == ']' || *p == '>' || *p == ')')
        return p + 1;
    while (p < end && !is_ws(*p) && !is_delim(*p))
        p++;
    return p;
}

/* A number followed by "G R": the object number of the reference, else 0. */
static int ref_of(const pdf_doc *d, const char *p)
{
    char *q;
    p = skip_ws(d, p);
    long n = strtol(p, &q, 10);
    if (q == p || n <= 0)
        return 0;
    const char *r = skip_ws(d, q);
    strtol(r, &q, 10);
    if (q == r)
        return 0;
    r = skip_ws(d, q);
    return (*r == 'R' && (r + 1 >= d->buf + d->len || is_ws(r[1]) || is_delim(r[1]))) ? (int)n : 0;
}

/* Skips a value of a dictionary or array, a reference "N G R" as one. */
static const char *skip_item(const pdf_doc *d, const char *p)
{
    return ref_of(d, p) ? skip_value(d, skip_value(d, skip_value(d, p))) : skip_value(d, p);
}

static const char *resolve(const pdf_doc *d, const char *p)
{
    for (int hops = 0; p != NULL && hops < 8; hops++) {
        int n = ref_of(d, p);
        if (n == 0)
            return skip_ws(d, p);
        p = (n < d->nobj) ? d->obj[n] : NULL;
    }
    return p ? skip_ws(d, p) : NULL;
}

/* The value of /key in the dictionary at dict (references resolved), or NULL. */
static const char *dict_get(const pdf_doc *d, const char *dict, const char *key)
{
    const char *end = d->buf + d->len;
    size_t klen = strlen(key);
    if (dict == NULL || dict[0] != '<' || dict[1] != '<')
        return NULL;
    const char *p = dict + 2;
    for (;;) {
        p = skip_ws(d, p);
        if (p >= end || (p[0] == '>' && p[1] == '>') || *p != '/')
            return NULL;
        const char *name = p + 1;
        p = skip_value(d, p);
        int match = (size_t)(p - name) == klen && memcmp(name, key, klen) == 0;
        if (match)
            return resolve(d, p);
        p = skip_item(d, p);
    }
}

static int name_is(const char *v, const char *name)
{
    size_t n = strlen(name);
    return v != NULL && v[0] == '/' && strncmp(v + 1, name, n) == 0 && (is_ws(v[1 + n]) || is_delim(v[1 + n]));
}

static double num_at(const pdf_doc *d, const char **pp)
{
    const char *p = skip_ws(d, *pp);
    char *q;
    double v = strtod(p, &q);
    *pp = q;
    return v;
}

static void add_page(pdf_doc *d, const pdf_page *pg)
{
    if (d->npages == d->cap) {
        d->cap = d->cap ? d->cap * 2 : 16;
        d->pages = realloc(d->pages, sizeof(pdf_page) * (size_t)d->cap);
    }
    d->pages[d->npages++] = *pg;
}

static void read_images(const pdf_doc *d, const char *resources, pdf_page *pg)
{
    const char *xobj = dict_get(d, resources, "XObject");
    const char *end = d->buf + d->len;
    if (xobj == NULL || xobj[0] != '<')
        return;
    const char *p = xobj + 2;
    for (;;) {
        p = skip_ws(d, p);
        if (p >= end || *p != '/')
            return;
        p = skip_value(d, p);
        const char *x = resolve(d, p);
        p = skip_item(d, p);
        if (x == NULL || !name_is(dict_get(d, x, "Subtype"), "Image"))
            continue;
        if (pg->images++ == 0) {
            const char *v = dict_get(d, x, "Width");
            const char *bits = dict_get(d, x, "BitsPerComponent");
            const char *cs = dict_get(d, x, "ColorSpace");
            const char *ht = dict_get(d, x, "Height");
            pg->imgWidth = v ? atoi(v) : 0;
            pg->imgHeight = ht ? atoi(ht) : 0;
            pg->imgDpi = (v && pg->w > 0) ? (int)(num_at(d, &v) * 72.0 / pg->w + 0.5) : 72;
            pg->imgBits = bits ? (int)num_at(d, &bits) : 8;
            pg->imgColor = name_is(cs, "DeviceRGB") ? 2 : name_is(cs, "DeviceCMYK") ? 3 : 1;
        }
    }
}

static void walk_pages(pdf_doc *d, const char *node, const char *box, const char *res, int depth)
{
    if (node == NULL || depth > 32)
        return;
    const char *v = dict_get(d, node, "MediaBox");
    if (v != NULL)
        box = v;
    v = dict_get(d, node, "Resources");
    if (v != NULL)
        res = v;
    const char *kids = dict_get(d, node, "Kids");
    if (kids != NULL && *kids == '[') {
        const char *p = kids + 1;
        for (;;) {
            p = skip_ws(d, p);
            if (p >= d->buf + d->len || *p == ']')
                return;
            walk_pages(d, resolve(d, p), box, res, depth + 1);
            p = skip_item(d, p);
        }
    }
    pdf_page pg = { 612, 792, 0, 0, 0, 0 };
    if (box != NULL && *box == '[') {
        const char *p = box + 1;
        double x0 = num_at(d, &p), y0 = num_at(d, &p), x1 = num_at(d, &p), y1 = num_at(d, &p);
        pg.w = x1 > x0 ? x1 - x0 : x0 - x1;
        pg.h = y1 > y0 ? y1 - y0 : y0 - y1;
    }
    read_images(d, res, &pg);
    add_page(d, &pg);
}

static void set_obj(pdf_doc *d, long n, const char *at)
{
    if (n <= 0 || n > 10000000)
        return;
    if (n >= d->nobj) {
        int size = (int)n * 2 + 16;
        d->obj = realloc(d->obj, sizeof(char *) * (size_t)size);
        memset(d->obj + d->nobj, 0, sizeof(char *) * (size_t)(size - d->nobj));
        d->nobj = size;
    }
    d->obj[n] = at;
}

static void index_objects(pdf_doc *d)
{
    char *end = d->buf + d->len;
    for (char *p = d->buf; p + 3 <= end && (p = memmem(p, (size_t)(end - p), "obj", 3)) != NULL; p += 3) {
        if (p + 3 < end && !is_ws(p[3]) && !is_delim(p[3]))
            continue;
        char *q = p - 1;
        if (q < d->buf || !is_ws(*q))
            continue;
        while (q > d->buf && is_ws(*q)) q--;
        while (q > d->buf && q[-1] >= '0' && q[-1] <= '9') q--;   /* generation */
        if (*q < '0' || *q > '9') continue;
        char *g = q - 1;
        if (g < d->buf || !is_ws(*g)) continue;
        while (g > d->buf && is_ws(*g)) g--;
        while (g > d->buf && g[-1] >= '0' && g[-1] <= '9') g--;   /* object number */
        if (*g < '0' || *g > '9') continue;
        set_obj(d, strtol(g, NULL, 10), p + 3);
    }
}

/* Inflates a Flate stream; NULL when it is not one. */
static unsigned char *inflate_all(const char *src, size_t n, size_t *outlen)
{
    z_stream z;
    memset(&z, 0, sizeof(z));
    if (inflateInit(&z) != Z_OK)
        return NULL;
    size_t cap = n * 4 + 1024;
    unsigned char *out = malloc(cap);
    z.next_in = (Bytef *)src;
    z.avail_in = (uInt)n;
    int rc;
    do {
        if (z.total_out == cap)
            out = realloc(out, cap *= 2);
        z.next_out = out + z.total_out;
        z.avail_out = (uInt)(cap - z.total_out);
        rc = inflate(&z, Z_NO_FLUSH);
    } while (rc == Z_OK);
    *outlen = z.total_out;
    inflateEnd(&z);
    if (z.total_out == 0) {
        free(out);
        return NULL;
    }
    return out;
}

/* The objects inside compressed object streams (/Type /ObjStm) join the index: their contents are
 * appended to the file's buffer. */
static void expand_object_streams(pdf_doc *d)
{
    size_t add = 0, count = 0;
    unsigned char **data = NULL;
    size_t *lens = NULL;
    int *nums = NULL;
    for (int n = 1; n < d->nobj; n++) {
        const char *o = d->obj[n] ? skip_ws(d, d->obj[n]) : NULL;
        if (o == NULL || !name_is(dict_get(d, o, "Type"), "ObjStm") || !name_is(dict_get(d, o, "Filter"), "FlateDecode"))
            continue;
        const char *p = skip_ws(d, skip_value(d, o));
        if (strncmp(p, "stream", 6) != 0)
            continue;
        p += 6;
        p += (*p == '\r');
        p += (*p == '\n');
        const char *len = dict_get(d, o, "Length");
        const char *end = memmem(p, (size_t)(d->buf + d->len - p), "endstream", 9);
        size_t n_in = len ? (size_t)num_at(d, &len) : 0;
        if (n_in == 0 || p + n_in > d->buf + d->len)
            n_in = end ? (size_t)(end - p) : 0;
        size_t out_len;
        unsigned char *out = inflate_all(p, n_in, &out_len);
        if (out == NULL)
            continue;
        data = realloc(data, sizeof(*data) * (count + 1));
        lens = realloc(lens, sizeof(*lens) * (count + 1));
        nums = realloc(nums, sizeof(*nums) * (count + 1));
        data[count] = out;
        lens[count] = out_len;
        nums[count++] = n;
        add += out_len + 1;
    }
    if (count == 0)
        return;
    /* the index keeps offsets while the buffer grows */
    for (int n = 0; n < d->nobj; n++)
        d->obj[n] = d->obj[n] ? (const char *)(uintptr_t)(d->obj[n] - d->buf + 1) : NULL;
    size_t *first = malloc(sizeof(size_t) * count), *objN = malloc(sizeof(size_t) * count), *at = malloc(sizeof(size_t) * count);
    for (size_t i = 0; i < count; i++) {
        const char *o = d->buf + (uintptr_t)d->obj[nums[i]] - 1;
        const char *v = dict_get(d, skip_ws(d, o), "First");
        first[i] = v ? (size_t)num_at(d, &v) : 0;
        v = dict_get(d, skip_ws(d, o), "N");
        objN[i] = v ? (size_t)num_at(d, &v) : 0;
    }
    d->buf = realloc(d->buf, d->len + add + 1);
    for (size_t i = 0; i < count; i++) {
        d->buf[d->len] = '\n';
        at[i] = d->len + 1;
        memcpy(d->buf + at[i], data[i], lens[i]);
        d->len += lens[i] + 1;
        free(data[i]);
    }
    d->buf[d->len] = 0;
    for (int n = 0; n < d->nobj; n++)
        d->obj[n] = d->obj[n] ? d->buf + (uintptr_t)d->obj[n] - 1 : NULL;
    for (size_t i = 0; i < count; i++) {
        const char *p = d->buf + at[i];
        for (size_t k = 0; k < objN[i]; k++) {
            long num = (long)num_at(d, &p);
            size_t off = (size_t)num_at(d, &p);
            if ((num >= d->nobj || d->obj[num] == NULL) && at[i] + first[i] + off < d->len)
                set_obj(d, num, d->buf + at[i] + first[i] + off);
        }
    }
    free(first); free(objN); free(at); free(data); free(lens); free(nums);
}

static void find_trailer(pdf_doc *d)
{
    char *end = d->buf + d->len;
    const char *last = NULL;
    for (char *p = d->buf; (p = memmem(p, (size_t)(end - p), "trailer", 7)) != NULL; p += 7)
        if (last == NULL || dict_get(d, skip_ws(d, p + 7), "Root") != NULL)
            last = p + 7;   /* a linearized file's last trailer has no /Root */
    if (last != NULL) {
        d->trailer = skip_ws(d, last);
        return;
    }
    /* cross-reference stream: its dictionary carries /Root */
    for (int n = d->nobj - 1; n > 0; n--) {
        const char *o = d->obj[n] ? skip_ws(d, d->obj[n]) : NULL;
        if (o && name_is(dict_get(d, o, "Type"), "XRef")) {
            d->trailer = o;
            return;
        }
    }
}

static void pdf_close(pdf_doc *d)
{
    free(d->buf);
    free(d->obj);
    free(d->pages);
    memset(d, 0, sizeof(*d));
}

/* Reads the file: 1 when it is a PDF with at least one page. */
static int pdf_open(const char *path, pdf_doc *d)
{
    memset(d, 0, sizeof(*d));
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (f == NULL)
        return 0;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    d->buf = malloc((size_t)(len > 0 ? len : 0) + 1);
    d->len = (len > 0 && fread(d->buf, 1, (size_t)len, f) == (size_t)len) ? (size_t)len : 0;
    fclose(f);
    d->buf[d->len] = 0;
    if (d->len < 8 || memmem(d->buf, d->len < 1024 ? d->len : 1024, "%PDF-", 5) == NULL) {
        pdf_close(d);
        return 0;
    }
    index_objects(d);
    expand_object_streams(d);
    find_trailer(d);
    const char *root = d->trailer ? dict_get(d, d->trailer, "Root") : NULL;
    walk_pages(d, root ? dict_get(d, root, "Pages") : NULL, NULL, NULL, 0);
    if (d->npages == 0) {
        /* page tree out of sight (object streams): count the page objects that can be seen */
        for (int n = 1; n < d->nobj; n++) {
            const char *o = d->obj[n] ? skip_ws(d, d->obj[n]) : NULL;
            if (o && name_is(dict_get(d, o, "Type"), "Page"))
                walk_pages(d, o, NULL, NULL, 32);
        }
    }
    if (d->npages == 0) {
        pdf_close(d);
        return 0;
    }
    return 1;
}

/* A text string of the Info dictionary, as UTF-8. */
static void info_string(const pdf_doc *d, const char *key, char *out, size_t size)
{
    const char *info = d->trailer ? dict_get(d, d->trailer, "Info") : NULL;
    const char *v = info ? dict_get(d, info, key) : NULL;
    unsigned char raw[1024];
    size_t n = 0;
    out[0] = 0;
    if (v == NULL)
        return;
    if (*v == '(') {
        const char *end = skip_value(d, v) - 1;
        for (const char *p = v + 1; p < end && n < sizeof(raw); p++) {
            if (*p != '\\') { raw[n++] = (unsigned char)*p; continue; }
            p++;
            const char *esc = strchr("nrtbf", *p);
            if (esc) raw[n++] = (unsigned char)"\n\r\t\b\f"[esc - "nrtbf"];
            else if (*p >= '0' && *p <= '7') {
                int c = 0;
                for (int k = 0; k < 3 && *p >= '0' && *p <= '7'; k++, p++) c = c * 8 + (*p - '0');
                p--;
                raw[n++] = (unsigned char)c;
            } else if (*p != '\r' && *p != '\n') raw[n++] = (unsigned char)*p;
        }
    } else if (*v == '<') {
        int hi = -1;
        for (const char *p = v + 1; *p && *p != '>' && n < sizeof(raw); p++) {
            int x = (*p >= '0' && *p <= '9') ? *p - '0' : (*p >= 'a' && *p <= 'f') ? *p - 'a' + 10 : (*p >= 'A' && *p <= 'F') ? *p - 'A' + 10 : -1;
            if (x < 0) continue;
            if (hi < 0) hi = x; else { raw[n++] = (unsigned char)(hi * 16 + x); hi = -1; }
        }
    }
    size_t o = 0;
    int utf16 = n >= 2 && raw[0] == 0xFE && raw[1] == 0xFF;
    for (size_t i = utf16 ? 2 : 0; i < n && o + 4 < size; i += utf16 ? 2 : 1) {
        unsigned int c = utf16 ? (i + 1 < n ? (raw[i] << 8 | raw[i + 1]) : 0) : raw[i];
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
}

/* ---------------------------------------------------------------- CIPFile.dll */

typedef struct { int nPageNumber; int nTotalPage; } CIPDOCINFO;

typedef struct {
    char szCreator[256], szProducer[256], szAuthor[256], szTitle[256], szSubTitle[256], szKeywords[256];
} PDF_DOC_INFO;

typedef struct { int rsv[16]; } SSPDF_INFO;

typedef struct {
    int nWidth, nHeight;
    double nXReso, nYReso;
    int nDepth, nBPL, nSize, clrMapSize;
    unsigned char colorMap[1024];
    void *pbyImg;
    void *hPdfImgInfos;
    int iPdfImgInfosCount, iPdfType, iJpegMode;
    double pageWidth, pageHeight;
} PDF_PAGE_IMG;

typedef struct { int nSize; void *pbyTxt; } PDF_PAGE_TXT;

typedef struct { int iBitsPerComponent, iColorSpaceType, iXDPI; } PDF_IMG_INFO;

int CIPFileLoad_CheckSupported(const char *path, CIPDOCINFO *doc)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return 0;
    doc->nTotalPage = d.npages;
    pdf_close(&d);
    return 1;
}

int CIPFile_GetPDFDocInfo(const char *path, PDF_DOC_INFO *info)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return 0;
    info_string(&d, "Creator", info->szCreator, sizeof(info->szCreator));
    info_string(&d, "Producer", info->szProducer, sizeof(info->szProducer));
    info_string(&d, "Author", info->szAuthor, sizeof(info->szAuthor));
    info_string(&d, "Title", info->szTitle, sizeof(info->szTitle));
    info_string(&d, "Subject", info->szSubTitle, sizeof(info->szSubTitle));
    info_string(&d, "Keywords", info->szKeywords, sizeof(info->szKeywords));
    int pages = d.npages;
    pdf_close(&d);
    return pages;
}

int CIPFile_GetSSPDFInfo(const char *path, SSPDF_INFO *info)
{
    PDF_DOC_INFO doc;
    (void)info;
    memset(&doc, 0, sizeof(doc));
    return CIPFile_GetPDFDocInfo(path, &doc) > 0 && strstr(doc.szCreator, "ScanSnap") != NULL;
}

/* 0 and the type (2 PDF/A, 1 other PDF); -1 when the file is not a PDF. */
int CIPFile_CheckPdfFormat(const char *path, unsigned int *pdfType)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return -1;
    *pdfType = memmem(d.buf, d.len, "pdfaid:part", 11) != NULL ? 2 : 1;
    pdf_close(&d);
    return 0;
}

/* Page information at the resolution of the page's image (72 dpi without one), 24-bit colour. */
int CIPFileLoad_GetFileInfo(const char *path, PDF_PAGE_IMG *img, CIPDOCINFO *doc)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return 0;
    doc->nTotalPage = d.npages;
    if (doc->nPageNumber < 1 || doc->nPageNumber > d.npages) {
        pdf_close(&d);
        return 0;
    }
    pdf_page pg = d.pages[doc->nPageNumber - 1];
    pdf_close(&d);
    double dpi = pg.images > 0 && pg.imgDpi > 0 ? pg.imgDpi : 72;
    img->pageWidth = pg.w;
    img->pageHeight = pg.h;
    img->nXReso = img->nYReso = dpi;
    img->nWidth = (int)(pg.w * dpi / 72.0 + 0.5);
    img->nHeight = (int)(pg.h * dpi / 72.0 + 0.5);
    img->nDepth = 24;
    img->nBPL = (img->nWidth * 24 + 31) / 32 * 4;
    img->nSize = 0;
    img->clrMapSize = 0;
    img->pbyImg = NULL;
    img->iPdfType = 1;
    img->iJpegMode = 0;
    img->iPdfImgInfosCount = pg.images;
    img->hPdfImgInfos = NULL;
    if (pg.images > 0) {
        /* a table of pointers, then the image informations */
        void **table = GlobalAlloc(0x40, (int)((sizeof(void *) + sizeof(PDF_IMG_INFO)) * (size_t)pg.images));
        PDF_IMG_INFO *infos = (PDF_IMG_INFO *)(table + pg.images);
        for (int i = 0; i < pg.images; i++) {
            infos[i].iBitsPerComponent = pg.imgBits;
            infos[i].iColorSpaceType = pg.imgColor;
            infos[i].iXDPI = pg.imgDpi;
            table[i] = &infos[i];
        }
        img->hPdfImgInfos = table;
    }
    return 1;
}

/* The last pages drawn: the caller may still wrap a Bitmap round a page after LoadPage_Free. */
static void *drawn[4];
static int drawn_next;

int CIPFileLoad_LoadPage(const char *path, CIPDOCINFO *doc, PDF_PAGE_IMG *img, PDF_PAGE_TXT *txt)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return 0;
    doc->nTotalPage = d.npages;
    pdf_close(&d);
    if (doc->nPageNumber < 1 || doc->nPageNumber > doc->nTotalPage || img->nWidth <= 0 || img->nHeight <= 0)
        return 0;
    int depth = img->nDepth > 0 ? img->nDepth : 24;
    int bpl = (img->nWidth * depth + 31) / 32 * 4;
    /* a row more: libgdiplus's JPEG encoder reads a 24-bit row as 4 bytes a pixel, past the last row's end */
    unsigned char *pixels = malloc((size_t)bpl * (size_t)(img->nHeight + 1));
    if (pixels == NULL)
        return 0;
    memset(pixels, 0xFF, (size_t)bpl * (size_t)img->nHeight);  /* white; the palette's last entry is white */
    if (depth <= 8) {
        int colors = 1 << depth;
        for (int i = 0; i < colors; i++) {
            unsigned char g = (unsigned char)(i * 255 / (colors - 1));
            img->colorMap[i * 4] = img->colorMap[i * 4 + 1] = img->colorMap[i * 4 + 2] = g;
            img->colorMap[i * 4 + 3] = 0;
        }
        img->clrMapSize = colors;
    }
    pthread_mutex_lock(&mem_lock);
    free(drawn[drawn_next]);
    drawn[drawn_next] = pixels;
    drawn_next = (drawn_next + 1) % 4;
    pthread_mutex_unlock(&mem_lock);
    img->nDepth = depth;
    img->nBPL = bpl;
    img->nSize = bpl * img->nHeight;
    img->pbyImg = pixels;
    txt->nSize = 0;
    txt->pbyTxt = NULL;
    return 1;
}

int CIPFileLoad_LoadPage_Free(PDF_PAGE_IMG *img, PDF_PAGE_TXT *txt)
{
    (void)img;
    txt->nSize = 0;
    txt->pbyTxt = NULL;
    return 1;
}

/* ---------------------------------------------------------------- CSECUPDF.dll */

/* 0 when not a PDF; else 2 (read), 1 (no open password, unless encrypted) and the prohibited
 * operations (the bits 4..2048 cleared in the encryption dictionary's /P). */
int SecurityGetPermitValue(const char *path)
{
    pdf_doc d;
    if (!pdf_open(path, &d))
        return 0;
    int value = 2 | 1;
    const char *enc = d.trailer ? dict_get(&d, d.trailer, "Encrypt") : NULL;
    if (enc != NULL) {
        const char *p = dict_get(&d, enc, "P");
        long perm = p ? (long)num_at(&d, &p) : -1;
        value = 2 | (int)(~perm & 0xF3C);
    }
    pdf_close(&d);
    return value;
}

/* ---------------------------------------------------------------- pgd_file.dll */

typedef struct {
    unsigned int biSize; int biWidth, biHeight; unsigned short biPlanes, biBitCount;
    unsigned int biCompression, biSizeImage; int biXPelsPerMeter, biYPelsPerMeter;
    unsigned int biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

typedef struct {
    char filename[260];
    int page, ant_size;
    void *hAnt, *hBuff;
    BITMAPINFOHEADER bih;
    int total, gray, turn, h_rev, v_rev, deskew, sweep, invert, z_mode, z_value, prm_num;
    int parameter[16];
    int id, halftone, width, height, tiffcomp, fax_change, anotation, save_id;
    short threshold, dither;
    int inoutdel, triming, rect_left, rect_top, rect_width, rect_height;
    int point_array[2048];
    int iPoint, anno_merge, scaledown_dpimode, iTextSize;
    void *hText, *hPdfImgInfos;
    int iPdfImgInfosCount, iPdfType, iJpegMode;
} FILE_INFO;

typedef struct {
    int id, open, save, multi, pixel_zoom_in, pixel_zoom_out, max_zoom, min_zoom, max_bin_zoom, min_bin_zoom, ext_num;
    unsigned char extstring[10][16];
    char typestring[256];
    int prm_num;
    int parameter[16];
    int save_mode;
    unsigned int anotation;
    int rsv[14];
} FUNC_INFO;

typedef struct { int save_seq, keta, start_num, increment; int rsv[16]; } SEQ_INFO;

typedef struct {
    int mode, num, id;
    void *pFuncInfo;
    SEQ_INFO seqinfo;
    int rsv[16];
} TYPE_INFO;

typedef struct {
    void *hWnd;
    char appname[256];
    int errdisp, key, pixel_zoom_in, pixel_zoom_out, max_zoom, min_zoom, max_bin_zoom, min_bin_zoom;
    TYPE_INFO typeinfo;
    int rsv[16];
} PGDF_OPEN;

typedef struct {
    int mode;
    char filename[260];
    int num;
    FILE_INFO *pFileInfo;
    int enable_func, enable_seq;
    FUNC_INFO funcinfo;
    SEQ_INFO seqinfo;
    int over_write, disable_num;
    void *disablefile;
    int result_num;
    void *enumfile;
    int pdf_compflg;
    int rsv[13];
} SAVE_FILE;

enum { PGDF_DLL_OPEN = 1, PGDF_DLL_CLOSE = 2, PGDF_GET_ERROR_CODE = 4, PGDF_SAVE_FILE = 8, PGDF_CHECK_SUPPORTED = 21 };
enum { PGDF_ERR_INVALID_FUNCTION = 0x3ed, PGDF_ERR_OPEN_FILE = 0x5e0, PGDF_ERR_SAVE_FILE = 0x5e2, PGDF_ERR_NO_SUPPORTED = 0x5f1 };

static FUNC_INFO *plugins;  /* in low memory: the kernel walks the table with int arithmetic */
static int last_key, last_error;

static void plugin(FUNC_INFO *f, int id, int multi, const char *type, const char *ext)
{
    memset(f, 0, sizeof(*f));
    f->id = id;
    f->open = 1;
    f->save = 1;
    f->multi = multi;
    f->ext_num = 1;
    strcpy((char *)f->extstring[0], ext);
    strcpy(f->typestring, type);
}

/* Writes the pages as a PDF of blank pages of their sizes; objects n+3.. are the images of the pages that had one. */
static int write_pdf(const char *path, const pdf_page *pg, int n)
{
    FILE *f = fopen(path, "wb");
    if (f == NULL)
        return 0;
    long *off = calloc((size_t)(2 * n + 3), sizeof(long));
    fprintf(f, "%%PDF-1.4\n");
    off[1] = ftell(f);
    fprintf(f, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    off[2] = ftell(f);
    fprintf(f, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", n);
    for (int i = 0; i < n; i++)
        fprintf(f, " %d 0 R", i + 3);
    fprintf(f, " ] >>\nendobj\n");
    for (int i = 0; i < n; i++) {
        off[i + 3] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %g %g] ", i + 3, pg[i].w, pg[i].h);
        if (pg[i].images > 0)
            fprintf(f, "/Resources << /XObject << /Im0 %d 0 R >> >> ", n + 3 + i);
        fprintf(f, ">>\nendobj\n");
        if (pg[i].images > 0) {
            off[n + 3 + i] = ftell(f);
            fprintf(f, "%d 0 obj\n<< /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /%s /BitsPerComponent %d /Length 0 >>\nstream\n\nendstream\nendobj\n",
                    n + 3 + i, pg[i].imgWidth, pg[i].imgHeight,
                    pg[i].imgColor == 2 ? "DeviceRGB" : pg[i].imgColor == 3 ? "DeviceCMYK" : "DeviceGray", pg[i].imgBits);
        }
    }
    long xref = ftell(f);
    fprintf(f, "xref\n0 %d\n0000000000 65535 f \n", 2 * n + 3);
    for (int i = 1; i < 2 * n + 3; i++)
        fprintf(f, off[i] ? "%010ld 00000 n \n" : "%010ld 65535 f \n", off[i]);
    fprintf(f, "trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", 2 * n + 3, xref);
    free(off);
    return fclose(f) == 0;
}

/* SAVE_FILE with the PDF plug-in: every (file, page) of pFileInfo as a page; with a sequence
 * (save_seq) one file a page, named <name>_<number of keta digits><ext>, else all in filename. */
static int save_file(SAVE_FILE *s)
{
    int n = s->num;
    pdf_page *pg = calloc((size_t)(n > 0 ? n : 1), sizeof(pdf_page));
    int ok = n > 0 && s->funcinfo.id == 50;
    last_error = ok ? 0 : PGDF_ERR_NO_SUPPORTED;
    for (int i = 0; ok && i < n; i++) {
        pdf_doc d;
        FILE_INFO *fi = &s->pFileInfo[i];
        if (!pdf_open(fi->filename, &d) || fi->page < 1 || fi->page > d.npages) {
            pdf_close(&d);
            ok = 0;
            last_error = PGDF_ERR_OPEN_FILE;
            break;
        }
        pg[i] = d.pages[fi->page - 1];
        pdf_close(&d);
    }
    s->enumfile = NULL;
    s->result_num = 0;
    if (ok && s->seqinfo.save_seq) {
        char base[300], ext[300] = ".pdf", name[620];
        const char *dot = strrchr(s->filename, '.');
        const char *slash = strrchr(s->filename, '/');
        size_t cut = (dot && (!slash || dot > slash)) ? (size_t)(dot - s->filename) : strlen(s->filename);
        snprintf(base, sizeof(base), "%.*s", (int)cut, s->filename);
        if (cut < strlen(s->filename))
            snprintf(ext, sizeof(ext), "%s", s->filename + cut);
        for (int i = 0; ok && i < n; i++) {
            snprintf(name, sizeof(name), "%s_%0*d%s", base, s->seqinfo.keta, s->seqinfo.start_num + i * s->seqinfo.increment, ext);
            ok = write_pdf(name, &pg[i], 1);
            s->result_num += ok;
        }
    } else if (ok) {
        ok = write_pdf(s->filename, pg, n);
        s->result_num = ok;
    }
    if (!ok && last_error == 0)
        last_error = PGDF_ERR_SAVE_FILE;
    free(pg);
    return ok;
}

int PgdFileEntry(int func_id, int key, void *arg)
{
    (void)key;
    switch (func_id) {
    case PGDF_DLL_OPEN: {
        PGDF_OPEN *o = arg;
        pthread_mutex_lock(&mem_lock);
        o->key = ++last_key;
        pthread_mutex_unlock(&mem_lock);
        if (plugins == NULL) {
            FUNC_INFO *table = GlobalAlloc(0x40, (int)sizeof(FUNC_INFO) * 3);
            plugin(&table[0], 50, 1, "PDF", "pdf");
            plugin(&table[1], 30, 0, "JPEG", "jpg");
            plugin(&table[2], 20, 1, "TIFF", "tif");
            plugins = table;
        }
        o->typeinfo.num = 3;
        o->typeinfo.pFuncInfo = plugins;
        return 1;
    }
    case PGDF_DLL_CLOSE:
        return 1;
    case PGDF_GET_ERROR_CODE:
        *(int *)arg = last_error;
        return 1;
    case PGDF_CHECK_SUPPORTED: {
        pdf_doc d;
        int ok = pdf_open(((FILE_INFO *)arg)->filename, &d);
        pdf_close(&d);
        last_error = ok ? 0 : PGDF_ERR_NO_SUPPORTED;
        return ok;
    }
    case PGDF_SAVE_FILE:
        return save_file(arg);
    default:
        last_error = PGDF_ERR_INVALID_FUNCTION;
        return 0;
    }
}
