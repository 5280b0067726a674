/*
 * Three string fields for one payment account: id, name and accountType.
 */
namespace MitaVo
{
    public class PaymentAccountEntity
    {
        public string id { get; set; }
        public string name { get; set; }
        public string accountType { get; set; }
    }
}
