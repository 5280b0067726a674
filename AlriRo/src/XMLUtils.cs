/*
 * Writes envelope models to Envelope.xml with XmlSerializer and reads the older model back. Each
 * Make method builds the path from cachePath and writes through the matching Write method. Only if
 * the write succeeds does it append that path to the caller's list. Every method catches
 * exceptions, logs them through LogHelper.ShowMsg, and returns false or null.
 */
using AlriRo.Model;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AlriRo
{
    internal class XMLUtils
    {

       /// <summary>
       /// 生成加密Xml
       /// </summary>
        public static bool MakeXmlEnvelope(List<string> zipFilePathList, EnvelopBean envelopBean, ENCRYPTED_KEY_ENVELOPE_XML xmlBean,string cachePath)
        {
            bool b = false;
            try
            {
                envelopBean.ORG_CODE = envelopBean.ORG_CODE;
                envelopBean.ENCRYPTION_USER_TYPE = envelopBean.ENCRYPTION_USER_TYPE;
                envelopBean.ID_CARD_HASH = envelopBean.ID_CARD_HASH;
                // Both Make methods use this one file name, so with the same cachePath a later
                // call overwrites the earlier file.
                string envelopeXmlPath = cachePath + "/Envelope.xml";
                b = WriteXmlToFile(xmlBean, envelopeXmlPath);
                if (b)
                {
                    // The caller's list is changed in place, and repeated calls add the same path
                    // again.
                    zipFilePathList.Add(envelopeXmlPath);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.ShowMsg("MakeXmlEnvelope:" + ex.Message);
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Follows the same steps as MakeXmlEnvelope for the newer model, and logs under the same
        /// label.
        /// </summary>
        public static bool MakeXmlEnvelopeNew(List<string> zipFilePathList, EnvelopBean envelopBean, ENCRYPTED_KEY_ENVELOPE_XMLNew xmlBean, string cachePath)
        {
            bool b = false;
            try
            {
                envelopBean.ORG_CODE = envelopBean.ORG_CODE;
                envelopBean.ENCRYPTION_USER_TYPE = envelopBean.ENCRYPTION_USER_TYPE;
                envelopBean.ID_CARD_HASH = envelopBean.ID_CARD_HASH;
                string envelopeXmlPath = cachePath + "/Envelope.xml";
                b = WriteXmlToFileNew(xmlBean, envelopeXmlPath);
                if (b)
                {
                    zipFilePathList.Add(envelopeXmlPath);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.ShowMsg("MakeXmlEnvelope:" + ex.Message);
                b = false;
            }
            return b;
        }

        //写Xml
        public static bool WriteXmlToFileNew(ENCRYPTED_KEY_ENVELOPE_XMLNew model, string xmlPath)
        {
            bool b = false;
            try
            {

                // StreamWriter creates or overwrites the file as UTF-8 without a byte-order mark,
                // and null properties are left out of the XML.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ENCRYPTED_KEY_ENVELOPE_XMLNew));
                using (StreamWriter sw = new StreamWriter(xmlPath))
                {
                    xmlSerializer.Serialize(sw, model);
                }
                b = true;
            }
            catch (System.Exception ex)
            {
                LogHelper.ShowMsg("WriteXmlToFile:" + ex.Message);
                b = false;
            }
            return b;
        }

        //写Xml
        public static bool WriteXmlToFile(ENCRYPTED_KEY_ENVELOPE_XML model, string xmlPath)
        {
            bool b = false;
            try
            {

                // Disposing the writer flushes it before b is set, so true means the whole
                // document reached the file.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ENCRYPTED_KEY_ENVELOPE_XML));
                using (StreamWriter sw = new StreamWriter(xmlPath))
                {
                    xmlSerializer.Serialize(sw, model);
                }
                b = true;
            }
            catch (System.Exception ex)
            {
                LogHelper.ShowMsg("WriteXmlToFile:" + ex.Message);
                b = false;
            }
            return b;
        }

        //读Xml
        public static ENCRYPTED_KEY_ENVELOPE_XML GetENVELOPE_XML(string xmlPath)
        {
            try
            {
                // A missing file makes FileMode.Open throw, which becomes null. The root must be
                // ENCRYPTED_KEY_ENVELOPE_XML, and elements unknown to the older model are ignored.
                FileStream fs = new FileStream(xmlPath, FileMode.Open);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ENCRYPTED_KEY_ENVELOPE_XML));//这里传递的类型就是实体类的类型
                ENCRYPTED_KEY_ENVELOPE_XML model = (ENCRYPTED_KEY_ENVELOPE_XML)xmlSerializer.Deserialize(fs);
                fs.Close();
                return model;
            }
            catch (System.Exception ex)
            {
                LogHelper.ShowMsg("GetENVELOPE_XML:" + ex.Message);
                return null;
            }
        }
    }
}
