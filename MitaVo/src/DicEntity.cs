/*
 * Dictionary entry with nine string properties. Each is a plain get/set over its own private
 * field, with no validation or conversion.
 */
namespace MitaVo
{
    public class DicEntity
    {
        private string dictCode;
        public string DictCode
        {
            get { return dictCode; }
            set { dictCode = value; }
        }
        private string dictSort;
        /// <summary>
        /// DictSort is a string, so ordering by it is textual: "10" sorts before "9". Parse it
        /// first if numeric order is needed.
        /// </summary>
        public string DictSort
        {
            get { return dictSort; }
            set { dictSort = value; }
        }
        private string dictLabel;
        public string DictLabel
        {
            get { return dictLabel; }
            set { dictLabel = value; }
        }
        private string dictValue;
        public string DictValue
        {
            get { return dictValue; }
            set { dictValue = value; }
        }
        private string dictType;
        public string DictType
        {
            get { return dictType; }
            set { dictType = value; }
        }
        private string cssClass;
        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }
        private string listClass;
        public string ListClass
        {
            get { return listClass; }
            set { listClass = value; }
        }
        private string isDefault;
        /// <summary>
        /// IsDefault and Status are strings too, so any flag meaning depends on the values callers
        /// store.
        /// </summary>
        public string IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }
        private string status;
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
    }

}
