/* Stand-in for LocalToolLicHr.dll: WriteLic would write the key tool's licence; no licence can
   be had here, so it always refuses (a non-zero result; 0 means written). */
int WriteLic(void)
{
    return 1;
}
