/* Stand-in for kernel32 off Windows, the host: the calls of FirmwareTables. The 'RSMB' table
   is the file rsmb.bin in the current directory, header included. */
#include <errno.h>
#include <stdio.h>
#include <unistd.h>

unsigned int GetSystemFirmwareTable(unsigned int provider, unsigned int tableId, void *buffer, unsigned int size)
{
	FILE *file = provider == 0x52534D42 ? fopen("rsmb.bin", "rb") : NULL;
	if (!file) {
		errno = ENOENT;
		return 0;
	}
	fseek(file, 0, SEEK_END);
	unsigned int length = ftell(file);
	/* Too small or no buffer: nothing written, the size needed returned */
	if (buffer && size >= length) {
		rewind(file);
		length = fread(buffer, 1, length, file);
	}
	fclose(file);
	return length;
}

int GetFirmwareType(int *type)
{
	*type = access("/sys/firmware/efi", F_OK) == 0 ? 2 : 1;
	return 1;
}
