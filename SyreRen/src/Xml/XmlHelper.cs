/*
 * Static helpers that parse XML strings with XmlDocument and XPath, convert between a DataTable
 * and XML text, and map XML to and from objects with XmlSerializer. Each XPath reader loads the
 * whole string into a fresh XmlDocument and queries it. Each one turns any parse or XPath failure
 * into an empty string, so callers cannot tell bad input from a missing node.
 * ConvertDataTableToXML returns an empty string on failure, while ConvertXMLToDataTable and
 * DESerializer return null. XmlToList and XmlSerialize let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SyreRen.Xml
{
    public class XmlHelper
    {
        /// <summary>
        /// 获取Xml 节点值
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        public static string GetXmlNodeText(string xmlString, string xpath)
        {
            try
            {
                string val = "";
                XmlDocument document = new XmlDocument();
                // With no resolver set, LoadXml does not fetch external DTDs or entities that the
                // document refers to. The same setting appears in each XmlDocument loader below
                // and on the reader in ConvertXMLToDataTable.
                document.XmlResolver = null;
                document.LoadXml(xmlString);
                // SelectSingleNode returns the first match in document order, or null. InnerText
                // joins the text of all descendants, so '<a><b>x</b><c>y</c></a>' with xpath '/a'
                // yields 'xy'.
                if (document.SelectSingleNode(xpath) != null)
                {
                    val = document.SelectSingleNode(xpath).InnerText;
                }

                return val;
            }
            catch (Exception)
            {
                // Reached for both malformed XML, which throws from LoadXml, and an invalid XPath
                // expression, which throws from SelectSingleNode.
                return "";
            }
        }

        /// <summary>
        /// 获取Xml 单个节点
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        public static string GetXmlSingleNode(string xmlString, string xpath)
        {
            try
            {
                string val = "";
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(xmlString);
                if (document.SelectSingleNode(xpath) != null)
                {
                    // InnerXml keeps the child markup, so the same input with '/a' gives
                    // '<b>x</b><c>y</c>' rather than only the text.
                    val = document.SelectSingleNode(xpath).InnerXml;
                }
                return val;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获取Xml 节点列表
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        /// <param name="nodeName"></param>
        public static string GetXmlNodeList(string xmlString, string xpath, string nodeName)
        {
            try
            {
                string val = "";
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(xmlString);
                if (document.SelectNodes(xpath) != null)
                {
                    foreach (XmlNode item in document.SelectNodes(xpath))
                    {
                        // Each match's inner markup is wrapped in a nodeName element and appended
                        // with no enclosing root. For example, '<r><i>a</i><i>b</i></r>' with
                        // xpath '/r/i' and nodeName 'x' gives '<x>a</x><x>b</x>', and no match
                        // gives ''.
                        val += "<" + nodeName + ">" + item.InnerXml + "</" + nodeName + ">";
                    }
                }

                return val;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获取Xml 节点列表
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="xpath"></param>
        public static string GetXmlList(string xmlString, string xpath)
        {
            try
            {               
                string val = "";
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(xmlString);
                // This is the same lookup and result as GetXmlSingleNode: the first match's inner
                // markup, not a list of the matching nodes.
                if (document.SelectSingleNode(xpath) != null)
                {
                    val = document.SelectSingleNode(xpath).InnerXml;
                }

                return val;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// DataTable转换成xml
        /// </summary>
        /// <param name="xmlDS">DataTable</param>
        /// <returns>xml</returns>
        public static string ConvertDataTableToXML(DataTable xmlDS)
        {
            MemoryStream stream = null;
            XmlTextWriter writer = null;
            try
            {
                stream = new MemoryStream();
                // UTF8Encoding(false) writes no byte order mark, so the bytes read back below
                // decode without a leading BOM character.
                writer = new XmlTextWriter(stream, new UTF8Encoding(false));
                xmlDS.WriteXml(writer);
                int count = (int)stream.Length;
                byte[] arr = new byte[count];
                // Writing left the stream position at the end, so it is rewound before the bytes
                // are copied into arr.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(arr, 0, count);
                UTF8Encoding utf = new UTF8Encoding();
                // Decodes the copied bytes as UTF-8 and trims the whitespace around the XML text.
                return utf.GetString(arr).Trim();
            }
            catch
            {
                return String.Empty;
            }
            finally
            {
                // Closing the XmlTextWriter also closes the MemoryStream under it. This runs after
                // the return value has already been computed.
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// 将XML转换为DataTable
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public static DataTable ConvertXMLToDataTable(string xmlData)
        {
            StringReader stream = null;
            XmlTextReader reader = null;
            try
            {
                DataSet xmlDS = new DataSet();
                stream = new StringReader(xmlData);
                //从stream装载到XmlTextReader
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                xmlDS.ReadXml(reader);
                // ReadXml infers tables from the XML, and only the first one is returned. XML that
                // yields no table throws on Tables[0] and lands in the catch, so the result is
                // null.
                return xmlDS.Tables[0];
            }
            catch (Exception ex)
            {
                string strTest = ex.Message;
                // Every failure returns null; the captured message is not passed on.
                return null;
            }
            finally
            {
                // Closing the reader also releases the StringReader it wraps.
                if (reader != null) reader.Close();
            }
        }


        /// <summary>
        /// 反序列化xml 到泛型体的list数据结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <param name="rootName"></param>
        /// <returns></returns>
        public static List<T> XmlToList<T>(string xml, string rootName) where T : class
        {
            // XmlRootAttribute replaces the default root name that the serializer expects for
            // List<T>, so the XML root must be named rootName with one child element per item.
            // There is no catch here, so malformed XML or a wrong root throws
            // InvalidOperationException to the caller.
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute(rootName));
            using (StringReader sr = new StringReader(xml))
            {
                List<T> model = mySerializer.Deserialize(sr) as List<T>;
                return model;
            }
        }
        /// <summary>
        /// 反序列化xml到泛型体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public static T DESerializer<T>(string strXML) where T : class
        {
            try
            {
                using (StringReader sr = new StringReader(strXML))
                {
                    XmlSerializer xmldes = new XmlSerializer(typeof(T));
                    // The serializer is built for typeof(T), so the root element must match T's
                    // XML type or root name.
                    return xmldes.Deserialize(sr) as T;
                }
            }
            catch (Exception)
            {
                // Null stands for any failure, including a mismatched root element or malformed
                // text.
                return null;
            }
        }

        public static string XmlSerialize<T>(T obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                Type t = obj.GetType();
                // Uses the runtime type of obj rather than T, so a derived instance is written
                // with its own members and root name. A null obj throws NullReferenceException
                // here.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(sw, obj);
                sw.Close();
                // StringWriter.ToString still returns the buffered text after Close. The XML
                // declaration names UTF-16, because that is the StringWriter's encoding.
                return sw.ToString();
            }
        }
    }
}
