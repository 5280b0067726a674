/* Stand-in for JSZY_CATool.dll (the certificate assistant's tool, SyreRen.Dll.JSZY_CAToolHelper):
   JSZY_IsNeedUpdateAssitant puts the tool's version in the caller's 10-byte buffer and answers
   that no update of the assistant is needed. */
#include <string.h>

int JSZY_IsNeedUpdateAssitant(char *sVersion)
{
    if (sVersion) strcpy(sVersion, "1.0.7.2");
    return 0;
}
