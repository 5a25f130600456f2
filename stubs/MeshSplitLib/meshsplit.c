/* MeshSplitLib stand-in: meshSplitWrapper turns the old collision file into the SDK's collision.lci (a plain copy of the PLY mesh). */
#include <stdio.h>

/* Returns 1 when the output is written, 0 when the input is missing or the output cannot be written.
   The bounds and cell sizes are accepted and not needed: the stand-in keeps the mesh in one piece. */
int meshSplitWrapper(const float *min, const float *max, float cellLengthX, float cellLengthY,
                     const char *inputFilePath, const char *outputFilePath)
{
    FILE *in = inputFilePath ? fopen(inputFilePath, "rb") : NULL;
    if (!in) return 0;
    FILE *out = outputFilePath ? fopen(outputFilePath, "wb") : NULL;
    if (!out) { fclose(in); return 0; }
    char buf[65536];
    size_t n;
    int ok = 1;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) { ok = 0; break; }
    fclose(in);
    if (fclose(out) != 0) ok = 0;
    if (!ok) remove(outputFilePath);
    return ok;
}
