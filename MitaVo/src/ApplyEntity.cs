/*
 * Holds two strings, caType and xsType, both null until assigned.
 */
namespace MitaVo
{
    public class ApplyEntity
    {
   
        public string caType
        {
            get;set;
        }

        public string xsType
        {
            get;set;
        }
    }




}
