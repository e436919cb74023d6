/* Stand-in for Windows' ntdll.dll on Linux, built into libntdll.so beside the agent's exe:
   NtQueryInformationProcess fills in the calling process's own id and its parent's id. */
#include <string.h>
#include <unistd.h>

typedef struct {
    void *Reserved1;
    void *PebBaseAddress;
    void *Reserved2[2];
    void *UniqueProcessId;
    void *InheritedFromUniqueProcessId;
} PROCESS_BASIC_INFORMATION;

int NtQueryInformationProcess(void *processHandle, int informationClass, void *information, int length, int *returnLength)
{
    PROCESS_BASIC_INFORMATION info;
    if (informationClass != 0 || length < (int)sizeof(info))
        return (int)0xC0000004; /* STATUS_INFO_LENGTH_MISMATCH */
    memset(&info, 0, sizeof(info));
    info.UniqueProcessId = (void *)(long)getpid();
    info.InheritedFromUniqueProcessId = (void *)(long)getppid();
    memcpy(information, &info, sizeof(info));
    if (returnLength)
        *returnLength = sizeof(info);
    return 0;
}
