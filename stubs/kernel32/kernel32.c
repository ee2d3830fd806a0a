/* Stand-in for the two functions of Windows' profile API (kernel32) that InIHelper calls,
   for use off Windows: an INI file of [section] lines and key=value lines, in UTF-8. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Reads a whole file into a string that the caller frees; an empty string where there is none. */
static char *read_all(const char *path)
{
    FILE *in = fopen(path, "rb");
    long size = 0;
    char *text;
    if (in && fseek(in, 0, SEEK_END) == 0)
    {
        size = ftell(in);
        rewind(in);
    }
    text = calloc(size + 1, 1);
    if (in)
    {
        size = (long)fread(text, 1, size, in);
        text[size] = 0;
        fclose(in);
    }
    return text;
}

/* Cuts white space off both ends of a string, in place. */
static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
    {
        s++;
    }
    while (end > s && isspace((unsigned char)end[-1]))
    {
        *--end = 0;
    }
    return s;
}

/* Cuts the next line off *rest, in place; NULL at the end of the text. */
static char *next_line(char **rest)
{
    char *line = *rest, *end;
    if (!*line)
    {
        return NULL;
    }
    end = strchr(line, '\n');
    *rest = end ? end + 1 : line + strlen(line);
    if (end)
    {
        *end = 0;
    }
    return line;
}

/* Tells what a line is: 1 and *name set for a [section] line, 2 and *name set for a key=value line
   (*value set too), 0 for any other line. Works on a copy that the caller frees. */
static int parse(const char *line, char **copy, char **name, char **value)
{
    char *t, *mark;
    *copy = strdup(line);
    t = trim(*copy);
    if (*t == '[' && (mark = strchr(t, ']')) != NULL)
    {
        *mark = 0;
        *name = trim(t + 1);
        return 1;
    }
    if ((mark = strchr(t, '=')) != NULL)
    {
        *mark = 0;
        *name = trim(t);
        *value = trim(mark + 1);
        return 2;
    }
    return 0;
}

/* Copies the key's value in its section, or def where either is missing, into buffer, cut to size - 1;
   returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
    char *text = read_all(file), *rest = text, *line, *copy = NULL, *name, *value;
    const char *found = def ? def : "";
    int in_section = 0, kind, length = 0;
    while ((line = next_line(&rest)) != NULL)
    {
        free(copy);
        kind = parse(line, &copy, &name, &value);
        if (kind == 1)
        {
            in_section = strcasecmp(name, section) == 0;
        }
        else if (kind == 2 && in_section && strcasecmp(name, key) == 0)
        {
            found = value;
            break;
        }
    }
    if (size > 0)
    {
        length = (int)strlen(found);
        length = length < size - 1 ? length : size - 1;
        memcpy(buffer, found, length);
        buffer[length] = 0;
    }
    free(copy);
    free(text);
    return length;
}

/* Sets the key's value in its section: replaces it, adds the key at the end of its section, or appends
   the section with the key; every other line stays. Returns 1, or 0 where the file cannot be written. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char *text = read_all(file), *rest = text, *line, *copy, *name, *value;
    int in_section = 0, done = 0, kind;
    FILE *out = fopen(file, "w");
    if (!out)
    {
        free(text);
        return 0;
    }
    while ((line = next_line(&rest)) != NULL)
    {
        kind = parse(line, &copy, &name, &value);
        if (kind == 1)
        {
            if (in_section && !done)
            {
                fprintf(out, "%s=%s\n", key, val);
                done = 1;
            }
            in_section = strcasecmp(name, section) == 0;
        }
        if (kind == 2 && in_section && !done && strcasecmp(name, key) == 0)
        {
            fprintf(out, "%s=%s\n", key, val);
            done = 1;
        }
        else
        {
            fprintf(out, "%s\n", line);
        }
        free(copy);
    }
    if (!done && !in_section)
    {
        fprintf(out, "[%s]\n", section);
    }
    if (!done)
    {
        fprintf(out, "%s=%s\n", key, val);
    }
    free(text);
    return fclose(out) == 0;
}
