using System;
using System.Collections.Generic;
using System.Reflection;

namespace AlriRo
{
    /// <summary>
    /// 报文的统一的对象
    /// </summary>
    [Obfuscation(Exclude = true)]
    class InfoKeyModel
    {
        /// <summary>
        /// 密钥唯一标识
        /// </summary>
        public string keyid { get; set; }
        /// <summary>
        /// 密钥产品
        /// </summary>
        public string keyProduct { get; set; }
        /// <summary>
        /// 密钥类型文字描述
        /// </summary>
        public string keyType { get; set; }
        /// <summary>
        /// 密钥VID
        /// </summary>
        public string vid { get; set; }
        /// <summary>
        /// 密钥PID
        /// </summary>
        public string pid { get; set; }
        /// <summary>
        /// 密钥名称
        /// </summary>
        public string keyName { get; set; }
        /// <summary>
        /// 密钥SKFdll路径
        /// </summary>
        public string skfPath { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        public string provider { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime updateTime { get; set; }
        /// <summary>
        /// RA的列表
        /// </summary>
        public List<InfoRaModel> raList { get; set; }

    }
    /// <summary>
    /// ra信息
    /// </summary>
    [Obfuscation(Exclude = true)]
    class InfoRaModel
    {
        /// <summary>
        /// RA的唯一标识
        /// </summary>
        public string raid { get; set; }
        /// <summary>
        /// RA机构代码
        /// </summary>
        public int raOrgCode { get; set; }
        /// <summary>
        /// RA机构名称
        /// </summary>
        public string raOrgName { get; set; }
        /// <summary>
        /// RA机构地址
        /// </summary>
        public string raOrgAddr { get; set; }
        /// <summary>
        /// CA的唯一标识
        /// </summary>
        public string caid { get; set; }
        /// <summary>
        /// RA关键字
        /// </summary>
        public string raKeyword { get; set; }
        /// <summary>
        /// 用户证书关键字
        /// </summary>
        public string userKeyword { get; set; }
        /// <summary>
        /// CADLL对应跟路径名称
        /// </summary>
        public string caDriverPath { get; set; }
        /// <summary>
        /// 客户端名称
        /// </summary>
        public string clientName { get; set; }
        /// <summary>
        /// 客户端编码
        /// </summary>
        public string clientCode { get; set; }
        /// <summary>
        /// 客户端链接
        /// </summary>
        public string clientUrl { get; set; }
        /// <summary>
        /// 客户端类型（1,p客户端  2,h5客户端）
        /// </summary>
        public string clientType { get; set; }
        /// <summary>
        /// 注册表集合
        /// </summary>
        public List<InfoRaRegModel> zzList { get; set; }
    }
    /// <summary>
    /// 注册表集合
    /// </summary>
    [Obfuscation(Exclude = true)]
    class InfoRaRegModel
    {

        /// <summary>
        /// 唯一标识
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 注册表（org.regprop.parentCode ）
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// RA的唯一标识
        /// </summary>
        public string raId { get; set; }
        /// <summary>
        /// 值（5101）
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// 类型（3）数据类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 删除标识
        /// </summary>
        public string delFlag { get; set; }
        /// <summary>
        /// 表达式
        /// </summary>
        public string trem { get; set; }
        /// <summary>
        /// 表达式名称
        /// </summary>
        public string tremname { get; set; }

    }

    /// <summary>
    /// 证书信息
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CertificateX
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 指纹 SHA1
        /// </summary>
        public string ThumbprintSHA1 { get; set; }
        /// <summary>
        /// 指纹 MD5
        /// </summary>
        public string ThumbprintMD5 { get; set; }
        /// <summary>
        /// 展示名
        /// </summary>
        public string FriendlyName { get; set; }
        /// <summary>
        ///  内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 颁发者
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 有效期时间（时间戳）
        /// </summary>
        public int NotBeforeTimestamp { get; set; }
        /// <summary>
        /// 到期时间（时间戳）
        /// </summary>
        public int NotAfterTimestamp { get; set; }
        /// <summary>
        /// 有效期时间
        /// </summary>
        public string NotBeforeSystemTime { get; set; }
        /// <summary>
        /// 到期时间
        /// </summary>
        public string NotAfterSystemTime { get; set; }
        /// <summary>
        /// 密钥长度
        /// </summary>
        public int Keybits { get; set; }
        /// <summary>
        /// 密钥用法
        /// </summary>
        public int KeyUsage { get; set; }

        /// <summary>
        /// 算法
        /// </summary>
        public string Algorithm { get; set; }
        /// <summary>
        /// 证书类型
        /// </summary>
        public string CertType { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string DeviceSN { get; set; }
        /// <summary>
        /// 容器名
        /// </summary>
        public string ContainerName { get; set; }
        /// <summary>
        /// 提供者
        /// </summary>
        public string ProviderName { get; set; }
        /// <summary>
        /// 证书主题密钥标识符
        /// </summary>
        public string CertSubjectKeyID { get; set; }
        /// <summary>
        /// SKF库Path
        /// </summary>
        public string SKFPath { get; set; }
    }

    /// <summary>
    /// XmlType renames the serialized element to Response, so XML produced from this class uses
    /// that name rather than the class name. Renaming the class does not change the wire format.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    [System.Xml.Serialization.XmlType("Response")]
    class FileEncEntity
    {
        /// <summary>
        /// FileStr and the key fields below are plain strings with no format enforced here.
        /// Serialization keeps them as-is under their property names, so renaming a property
        /// changes the XML element names.
        /// </summary>
        public string FileStr { get; set; }
        /// <summary>
        /// PublicKey and EncKey form one pair. The Tbr and Zbr properties below repeat the same
        /// pair for two further parties.
        /// </summary>
        public string PublicKey { get; set; }
        public string EncKey { get; set; }
        public string TbrPublicKey { get; set; }
        public string TbrEncKey { get; set; }
        public string ZbrPublicKey { get; set; }
        public string ZbrEncKey { get; set; }
    }
    /// <summary>
    /// app信息类（大量参数 多打補丁，整包更新，自身包括app参数，以及标准化程序参数）
    /// 扫描后的更新接口为准 SVN相关的信息更新则 以 AppInstallUpdate表为准 介质方式 以AppInstallModel为准 
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AppModel
    {
        /// <summary>
        /// appkey(传入标示)
        /// </summary>
        public string appkey { get; set; }
        /// <summary>
        /// 可执行文件exe  包括 补丁的exe  绝对路径
        /// </summary>
        public string dllPath { get; set; }
        /// <summary>
        /// 系统id（这个数据是在systemDics表中 systemid类型的id，表示id，以便更新使用）
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 系统名称（这个数据是在systemDics表中 systemid类型的value，表示名称）
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 系统图标
        /// </summary>
        public string img { get; set; }
        /// <summary>
        /// 系统版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 版本号路径（软件服务器相关路径）
        /// </summary>
        public string versionpath { get; set; }
        /// <summary>
        /// 下载安装包大小
        /// </summary>
        public string size { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 下载路径
        /// </summary>
        public string downUrl { get; set; }
        /// <summary>
        /// 安装文件（标准化为安装文件名）
        /// </summary>
        public string setup { get; set; }
        /// <summary>
        /// 安装文件命令（安装文件的参数）
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// 连通性测试(用于服务器)sql DataTable  
        /// </summary>
        public string test { get; set; }
        /// <summary>
        /// 类型（app 、  update）soft 平台服务器
        /// 如果存在，就不操作，如果没有就操作
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 本地路径（已经安装的路径，如果为soft 则cfgpath + ~contrast 文件 editor SQL 标识路径判断，后期需要更改）
        /// </summary>
        public string localpath { get; set; }

        /// <summary>
        /// uninstallpath卸载相关程序的命令行参数
        /// </summary>
        public string uninstallpath { get; set; }

    }


    /// <summary>
    /// 配置文件专用model
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ItemModel
    {
        /// <summary>
        /// 配置文件唯一标识
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 配置文件绑定的系统
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// 配置文件名称
        /// </summary>
        public string configFileName { get; set; }

        /// <summary>
        /// 配置文件读取URL
        /// </summary>
        public string configFileApiUrl { get; set; }

        /// <summary>
        /// 配置文件类型 1 前置机配置文件，2 一体机的配置文件
        /// </summary>
        public string configFileType { get; set; }
    }
}
