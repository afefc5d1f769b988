using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace MeldeVia.Xml
{
    /// <summary>
    /// This class provides a very simple way to cache XmlSchemaSets which can then be used to validate XML data against
    /// a set of XML schemas for both reading (Requests) and writing (Responses).
    /// </summary>
    public class K2XmlSchemaCache
    {
        /// <summary>
        /// The names of all the schemas added to reads or writes via the AddSchema() method.
        /// </summary>
        string[] m_Names;
        /// <summary>
        /// All the default Xml schema sets added via the AddSchema() method.
        /// </summary>
        System.Xml.Schema.XmlSchemaSet[] m_Sets;

        /// <summary>
        /// Retrieve the detailed status (error) message if a schema failed to add.
        /// Empty if adding a schema was successful.
        /// </summary>
        public string LastErrorMsg { get { return lastErrorMsg; } }

        /// <summary>
        /// Detailed error message from last failure to add a schema set.
        /// </summary>
		protected string lastErrorMsg = string.Empty;

        public K2XmlSchemaCache() { }

        public System.Xml.Schema.XmlSchemaSet GetSet(bool bForRead, string SetName)
        {
            if (m_Sets != null)
            {
                for (int i = 0; i < m_Sets.Length; ++i)
                {
                    if (m_Names[i] == (bForRead ? "§xRead§" : "§xWrite§") + SetName)
                    {
                        return m_Sets[i];
                    }
                }
            }

            return null; // no such set
        }

        public bool AddSchema(bool bForRead,
                              string SetName, // set name - required
                              string TargetNamespace, // required
                              string SchemaURI // location passed to XmlReader.Create() - required
            )
        {
            lastErrorMsg = string.Empty;

            if (!string.IsNullOrWhiteSpace(SetName) &&
                !string.IsNullOrWhiteSpace(TargetNamespace) &&
                !string.IsNullOrWhiteSpace(SchemaURI))
            {
                XmlSchemaSet theSet = null;

                if (m_Sets == null)
                {
                    m_Names = new string[1];
                    m_Names[0] = (bForRead ? "§xRead§" : "§xWrite§") + SetName; // so first namespace added in each set is unique

                    m_Sets = new XmlSchemaSet[1];
                    theSet = new XmlSchemaSet();
                    m_Sets[0] = theSet;
                }
                else
                {
                    for (int i = 0; i < m_Sets.Length && (theSet == null); ++i)
                    {
                        if (m_Names[i] == (bForRead ? "§xRead§" : "§xWrite§") + SetName)
                        {
                            theSet = m_Sets[i];
                        }
                    }
                    if (theSet == null)
                    {
                        // need a new set
                        System.Array.Resize(ref m_Names, m_Names.Length + 1);
                        m_Names[m_Names.Length - 1] = (bForRead ? "§xRead§" : "§xWrite§") + SetName; // so first namespace added in each set is unique

                        System.Array.Resize(ref m_Sets, m_Sets.Length + 1);
                        theSet = new XmlSchemaSet();
                        m_Sets[m_Sets.Length - 1] = theSet;
                    }
                }

                if (theSet != null)
                {
                    try
                    {
                        XmlReaderSettings xmlSettings = new XmlReaderSettings();
                        xmlSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;

                        using (XmlReader xmlReader = XmlReader.Create(SchemaURI, xmlSettings))
                            return (theSet.Add(TargetNamespace, xmlReader) != null);
                    }
                    catch (System.Exception ex)
                    {
                        lastErrorMsg = ex.Message + "\r\n";
                        if (ex.InnerException != null) lastErrorMsg += ex.InnerException.Message + "\r\n";
                    }
                }
            }

            return false;
        }

        public bool HasSet(bool bForRead, string SetName)
        {
            if (m_Sets != null)
            {
                for (int i = 0; i < m_Sets.Length; ++i)
                {
                    if (m_Names[i] == (bForRead ? "§xRead§" : "§xWrite§") + SetName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Used to iterate through a node list or multiple matching nodes/attributes.
    /// </summary>
    public class K2XmlNodeList
    {
        internal System.Xml.XmlNodeList m_NodeList;
        internal int m_CurrentNode;

        public K2XmlNodeList(ref System.Xml.XmlNodeList NodeList)
        {
            m_NodeList = NodeList;
        }
    }
}
