/*
 * Reads XML strings with XPath, converts between XML and DataTables, and serializes objects with
 * XmlSerializer. The XPath helpers load a new XmlDocument on each call with XmlResolver set to
 * null, so external DTDs and entities are not fetched, and they turn any exception into an empty
 * string. DESerializer and ConvertXMLToDataTable return null on failure, and ConvertDataTableToXML
 * returns an empty string. XmlToList and XmlSerialize let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlriRo
{
    internal class XmlHelper
    {

        /// <summary>
        /// 获取节点值
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        public static string GetXmlNodeText(string xmlString, string xpath)
        {
            // Returns the text of the first node matching xpath with tags stripped: //a on
            // <r><a>x<b>y</b></a></r> gives xy. No match, bad XML or a bad XPath give an empty
            // string.
            try
            {
                string retValue = "";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);
                if (xmlDoc.SelectSingleNode(xpath) != null)
                {
                    retValue = xmlDoc.SelectSingleNode(xpath).InnerText;
                }
                return retValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Returns the first match's inner markup instead, so the same example gives
        /// x&lt;b&gt;y&lt;/b&gt;; GetXmlList does the same.
        /// </summary>
        public static string GetXmlSingleNode(string xmlString, string xpath)
        {
            try
            {
                string retValue = "";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);
                if (xmlDoc.SelectSingleNode(xpath)!=null)
                {
                    retValue = xmlDoc.SelectSingleNode(xpath).InnerXml;
                }
                return retValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        /// <summary>
        /// 获取节点列表(只能通过父级来取得节点结构)
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        /// <param name="nodeName"></param>
        public static string GetXmlNodeList(string xmlString, string xpath, string nodeName)
        {
            try
            {
                string retValue = "";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);
                if (xmlDoc.SelectNodes(xpath)!=null)
                {
                    foreach (XmlNode node in xmlDoc.SelectNodes(xpath))
                    {
                        // Each match's inner markup is re-wrapped in nodeName and appended. With
                        // xpath //item matching <item><a>1</a></item> and <item><a>2</a></item>,
                        // and nodeName row, the result is <row><a>1</a></row><row><a>2</a></row>.
                        // The matched nodes' own attributes are dropped.
                        retValue += "<" + nodeName + ">" + node.InnerXml + "</" + nodeName + ">";

                    }
                }

                return retValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        /// <summary>
        /// 获取节点列表(只能通过父级来取得节点结构)
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        public static string GetXmlList(string xmlString, string xpath)
        {
            try
            {
                string retValue = "";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);
                if (xmlDoc.SelectSingleNode(xpath) != null)
                {
                    retValue = xmlDoc.SelectSingleNode(xpath).InnerXml;
                }
                return retValue;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the table into memory as UTF-8 without a byte-order mark, then decodes the bytes
        /// back to a trimmed string. A table without a TableName makes WriteXml throw, which gives
        /// an empty string.
        /// </summary>
        public static string ConvertDataTableToXML(System.Data.DataTable xmlDS)
        {
            MemoryStream stream = null;
            XmlTextWriter writer = null;
            try
            {
                stream = new MemoryStream();
                writer = new XmlTextWriter(stream, new System.Text.UTF8Encoding(false));
                xmlDS.WriteXml(writer);
                int count = (int)stream.Length;
                byte[] arr = new byte[count];
                // Rewinds the stream because writing left the position at the end.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(arr, 0, count);
                System.Text.UTF8Encoding utf = new System.Text.UTF8Encoding();
                return utf.GetString(arr).Trim();
            }
            catch
            {
                return String.Empty;
            }
            finally
            {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// DataSet.ReadXml infers a schema from the markup, and the method returns the first table.
        /// Markup that yields no table makes Tables[0] throw, so the result is null, just as for
        /// unparseable input.
        /// </summary>
        public static System.Data.DataTable ConvertXMLToDataTable(string xmlData)
        {
            StringReader stream = null;
            XmlTextReader reader = null;
            try
            {
                System.Data.DataSet xmlDS = new System.Data.DataSet();
                stream = new StringReader(xmlData);
                //从stream装载到XmlTextReader
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                xmlDS.ReadXml(reader);
                return xmlDS.Tables[0];
            }
            catch (Exception ex)
            {
                string str = ex.Message;
                return null;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Expects rootName as the outer element with one child per item named after T: rootName
        /// Items and T Order read &lt;Items&gt;&lt;Order/&gt;&lt;Order/&gt;&lt;/Items&gt; into two
        /// Orders.
        /// </summary>
        public static List<T> XmlToList<T>(string xml, string rootName) where T : class
        {
            XmlSerializer serializer =
            new XmlSerializer(typeof(List<T>), new XmlRootAttribute(rootName));
            using (StringReader reader = new StringReader(xml))
            {
                List<T> list = serializer.Deserialize(reader) as List<T>;
                return list;
            }
        }

        /// <summary>
        /// 反序列化XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strXML"></param>
        public static T DESerializer<T>(string strXML) where T : class
        {
            // The root element must match T's XML name; a mismatch or a parse error gives null.
            try
            {
                using (StringReader sr = new StringReader(strXML))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return serializer.Deserialize(sr) as T;
                }
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// 序列化XML
        /// </summary>
        /// <typeparam name="T">范型对象，对象必须要声明 [XmlInclude( typeof( 真实Type ) ) ]</typeparam>
        /// <param name="obj">目标对象</param>
        public static string XmlSerialize<T>(T obj)
        {

            // Serializes with obj's runtime type rather than T, so a derived object writes its own
            // members, and a null obj throws. Because the target is a StringWriter, the XML
            // declaration names utf-16, and ToString still works after Close.
            using (StringWriter sw = new StringWriter())
            {
                Type t = obj.GetType();

                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(sw, obj);
                sw.Close();
                return sw.ToString();
            }
        }
    }
}
