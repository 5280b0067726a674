/*
 * Flat record of one organisation: name and type, card type and number, address and telephone,
 * three Url-suffixed fields, two user ids, and a second set of fr-prefixed card and contact
 * fields. All sixteen fields are strings with no defaults.
 */
namespace MitaVo
{
    /// <summary>
    /// 单位实体
    /// </summary>
   public class DwEntity
    {
       public string id { get; set; }
       public string type { get; set; }
       public string name { get; set; }
       public string cardType { get; set; }
       public string cardNo { get; set; }
       public string address { get; set; }
       public string telphone { get; set; }
       public string yyzzUrl { get; set; }
       public string sfzzmUrl { get; set; }
       public string sfzfmUrl { get; set; }
       public string userId { get; set; }
       public string sqUserId { get; set; }
       public string frCardType { get; set; }
       public string frCardNo { get; set; }
       public string frName { get; set; }
       public string frTelphone { get; set; }

    }
}
