/* Stand-in for the seal vendors' seal-reading tools behind AlriRo.SealToolHelper, one library per
   vendor built from this file (VENDOR): JSZY_SealTool.dll (XS), KG_ReadSealInfo.dll (KG),
   HRSealSdkV21.dll (HR). They read the vendor's seals from the soft token's seals/ folder.
   TORNEZA_IsExist: whether the key holds seals of the vendor; TORNEZA_ReadSealsData: the BSTR
   {"seallist":[...]} of them (the caller frees it). The BSTR parameter is not used. */
#include "token.h"
#include <stdint.h>
#include <stdlib.h>

int TORNEZA_IsExist(const uint16_t *param)
{
    int n = 0;
    (void)param;
    free(sl_list(VENDOR, &n));
    return n > 0;
}

void *TORNEZA_ReadSealsData(const uint16_t *param)
{
    char *json = sl_list(VENDOR, NULL);
    void *b = sl_bstr(json);
    (void)param;
    free(json);
    return b;
}
