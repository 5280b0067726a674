/*
 * Plain data classes for a seal service exchange, with no methods of their own. AlvorioSealEntity
 * pairs a head string with a body. The body carries QR code type, status, activation code, image
 * and a nested qrinfo, whose ext holds the seal file name and ASN data. AlvorioSealServiceEntity
 * carries unit, identity, user and signing-certificate fields plus a seallist of
 * AlvorioSealServiceSealEntity. StepEntity and AlvorioSealResInitEntity are separate flat string
 * bags that the other classes do not reference.
 */
using System.Collections.Generic;

namespace MitaVo
{
    public class StepEntity
    {
        public string trafficType { get; set; }
        public string cusType { get; set; }
        public string orderSource { get; set; }
        public string stepType { get; set; }
    }

    /// <summary>
    /// A new AlvorioSealEntity builds body, body.qrinfo and qrinfo.ext in turn, so that whole chain
    /// is non-null until something assigns null.
    /// </summary>
    public class AlvorioSealEntity
    {
        /// <summary>
        ///  请求结果
        /// </summary>
        public string head { get; set; }
        /// <summary>
        /// 请求数据
        /// </summary>
        public AlvorioSealBodyEntity body { get; set; } = new AlvorioSealBodyEntity();
    }

    public class AlvorioSealResInitEntity
    {
        public string CAType { get; set; }
        public string t { get; set; }
    }


    public class AlvorioSealBodyEntity
    {
        /// <summary>
        /// 型号类型
        /// 01-普通型密钥服务器
        /// 02-增强型密钥服务器
        /// 03-低价型服务器
        /// </summary>
        public string qrcodetype { get; set; }

        /// <summary>
        /// 状态
        /// 01-未配置
        /// 02-已配置
        /// 03-已经激活
        /// 04-已经关闭
        /// </summary>
        public string qrstatus { get; set; }

        /// <summary>
        /// 激活码
        /// </summary>
        public string activecode { get; set; }

        /// <summary>
        /// 常量信息，固定传递
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 二维码图像base64编码
        /// </summary>
        public string qrimagebase64 { get; set; }

        /// <summary>
        /// 二维码二维数据
        /// </summary>
        public AlvorioSealQrInfoEntity qrinfo { get; set; } = new AlvorioSealQrInfoEntity();
    }

    public class AlvorioSealQrInfoEntity
    {

        public string qrcodetype { get; set; }
        public string platformcode { get; set; }
        public string des { get; set; }
        public string certobject { get; set; }
        public string macobject { get; set; }
        /// <summary>
        /// The three lists start empty rather than null, so Add works on a fresh instance.
        /// Assigning null to any of them removes that guarantee.
        /// </summary>
        public List<string> oCts { get; set; } = new List<string>();
        public List<string> signatureobjects { get; set; } = new List<string>();
        public List<string> decryptobjects { get; set; } = new List<string>();
        public AlvorioSealQrInfoExtEntity ext { get; set; } = new AlvorioSealQrInfoExtEntity();
        /// <summary>
        /// timestamp is a 32-bit int that defaults to 0, so an unset value reads the same as an
        /// explicit 0.
        /// </summary>
        public int timestamp { get; set; } = 0;
    }

    public class AlvorioSealQrInfoExtEntity
    {

        public string SealFileName { get; set; }
        /// <summary>
        /// SealAsnData and res are kept as opaque strings; nothing in these classes parses or
        /// checks them.
        /// </summary>
        public string SealAsnData { get; set; }
        public string res { get; set; }
    }

    public class AlvorioSealServiceEntity
    {
        public string danweiname { get; set; }
        public string unitorgnum { get; set; }
        public string idcardtype { get; set; }
        public string idcardno { get; set; }
        public string usertype { get; set; }
        public string username { get; set; }
        public string signcert { get; set; }
        public string signcertsn { get; set; }
        public string devicenum { get; set; }
        public string certstartdate { get; set; }
        public string certenddate { get; set; }
        /// <summary>
        /// seallist starts as an empty list, so a holder with no seals yields zero items instead of
        /// null, unless null is assigned.
        /// </summary>
        public List<AlvorioSealServiceSealEntity> seallist { get; set; } = new List<AlvorioSealServiceSealEntity>();
    }
    public class AlvorioSealServiceSealEntity
    {
        public string sealname { get; set; }
        public string sealtype { get; set; }
        public string sealimg { get; set; }
        public string sealasn { get; set; }
    }
}
