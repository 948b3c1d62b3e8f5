/* Stand-in for the Windows API shlwapi.dll: StrCmpLogicalW, the natural order of Explorer
   (case-insensitive, runs of digits compared as numbers). Strings are UTF-16, as mono marshals CharSet.Unicode. */
typedef unsigned short wchar16;

static int is_digit(wchar16 c) { return c >= '0' && c <= '9'; }

static wchar16 fold(wchar16 c)
{
    if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7)) return c + 0x20;
    return c;
}

int StrCmpLogicalW(const wchar16 *a, const wchar16 *b)
{
    if (!a || !b) return a ? 1 : (b ? -1 : 0);
    while (*a && *b)
    {
        if (is_digit(*a) && is_digit(*b))
        {
            const wchar16 *ea, *eb;
            int len_a, len_b;
            while (*a == '0') a++;
            while (*b == '0') b++;
            for (ea = a; is_digit(*ea); ea++) {}
            for (eb = b; is_digit(*eb); eb++) {}
            len_a = (int)(ea - a);
            len_b = (int)(eb - b);
            if (len_a != len_b) return len_a < len_b ? -1 : 1;
            for (; a < ea; a++, b++)
                if (*a != *b) return *a < *b ? -1 : 1;
            continue;
        }
        if (fold(*a) != fold(*b)) return fold(*a) < fold(*b) ? -1 : 1;
        a++;
        b++;
    }
    return *a ? 1 : (*b ? -1 : 0);
}
