/*
 * Stand-in for the Windows API calls that the wrapper makes through kernel32.dll:
 * LoadLibrary and FreeLibrary, over dlopen and dlclose.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

/* The path comes as UTF-8 bytes; a Windows separator is read as '/'. Returns 0 on failure. */
void *LoadLibrary(const char *path)
{
	char *name = strdup(path);
	for (char *c = name; *c; c++)
		if (*c == '\\')
			*c = '/';
	void *handle = dlopen(name, RTLD_NOW);
	free(name);
	return handle;
}

int FreeLibrary(void *handle)
{
	return dlclose(handle) == 0;
}
