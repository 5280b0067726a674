/* Stand-in for GarvedexTech_CertIECtrl.dll (the key tool behind SyreRen.CFCA.DllHelper): of its
   HD_* entry points only HD_ClearEmptyContainer is called; it deletes the token's container
   when it holds no certificate. */
#include "token.h"

int HD_ClearEmptyContainer(void)
{
    char name[TK_NAME];
    if (!tk_present()) return 0;
    return !tk_container(name) || tk_has_cert() || tk_delete_container(name);
}
