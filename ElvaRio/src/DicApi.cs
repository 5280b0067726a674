using MitaVo;
using SyreRen.KingGrid;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElvaRio
{
    /// <summary>
    /// Dictionary lookups for the forms. The list itself comes from KingGridWebApi.GetDicListByType,
    /// which caches it under Cache/{type}.txt.
    /// </summary>
    public class DicApi
    {
        public static RetEntity<IList<DicEntity>> GetDicListByType(string dictType, string token)
        {
            return KingGridWebApi.GetDicListByType(dictType, token);
        }

        /// <summary>
        /// The label of a dictionary value, "" when the value or the dictionary is not found.
        /// </summary>
        public static string GetNameByDictValue(string dictType, string v, string token)
        {
            var res = GetDicListByType(dictType, token);
            if (res.code == "200")
            {
                var dm = res.data.Where(u => u.DictValue == v).FirstOrDefault();
                if (dm != null)
                {
                    return dm.DictLabel;
                }
            }
            return "";
        }

        /// <summary>
        /// The ID type code of a certificate's type letter: "0" is a person ("34_0"), every other
        /// letter a unit ("38_N"), as OneCertHelper sets the customer type.
        /// </summary>
        public static string GetZjlxCode(string zjlx)
        {
            return zjlx == "0" ? "34_0" : "38_N";
        }

        /// <summary>
        /// The DictValue of the checked entries, joined by ",".
        /// </summary>
        public static string GetChkVal(CheckedListBox chk)
        {
            List<string> vals = new List<string>();
            foreach (object item in chk.CheckedItems)
            {
                vals.Add(((DicEntity)item).DictValue);
            }
            return string.Join(",", vals);
        }
    }
}
