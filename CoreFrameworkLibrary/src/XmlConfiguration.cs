/*
 * Keeps a two-level settings store in an XML file shaped as
 * <Config><Section><Key>value</Key></Section></Config>. The constructor opens or creates the file,
 * loads it into an XmlDocument and indexes the root's child elements by name in F_Elements; every
 * later section lookup goes through that index. Readers only look, and fall back to a default when
 * the section, key or value is absent. Writers go through GetKey, which creates missing sections
 * and keys in memory, and nothing reaches disk until Save is called.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;

namespace CoreFrameworkLibrary
{
    public class XmlConfiguration : CoreClass
    {
        /// <summary>
        /// Section name to section element, filled from the file and by CreateSection.
        /// </summary>
        Dictionary<string, XmlNode> F_Elements;
        XmlElement F_RootNode;
        XmlDocument F_Document;
        string F_FileName;
        /// <summary>
        /// A missing file is created with an empty &lt;Config&gt; root, so a new name starts as an
        /// empty store.
        /// </summary>
        public XmlConfiguration(string FileName) : base()
        {
            FileStream F;

            if (File.Exists(FileName))
            {
                // This FileStream form asks for read and write access, so a read-only file fails
                // here even though it is only read.
                F = new FileStream(FileName, FileMode.Open);
            }
            else
            {
                // The file's folder is created when missing; a bare file name lies in the current
                // folder.
                if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(FileName))))
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
                F = new FileStream(FileName, FileMode.Create);
                // Writes the empty root so Load below finds a document element.
                byte[] Buf = Encoding.Default.GetBytes("<Config></Config>");
                F.Write(Buf, 0, Buf.Length);
                F.Flush(true);
                F.Close();
                // Reopening gives Load a stream at position 0; the stream just written stands at
                // its end.
                F = new FileStream(FileName, FileMode.Open);
            }
            F_Document = new XmlDocument();
            // A null resolver keeps Load from fetching any external DTD or entity the file refers
            // to.
            F_Document.XmlResolver = null;
            try
            {
                // Malformed XML throws XmlException out of the constructor.
                F_Document.Load(F);
            }
            finally
            {
                // The file is not held open, even when it does not load. Save later writes by name.
                F.Close();
            }
            F_Elements = new Dictionary<string, XmlNode>();
            LoadElements();
            F_FileName = FileName;
                
        }
        private void LoadElements()
        {
            // The root element's name is not checked, so any root element works.
            F_RootNode = F_Document.DocumentElement;
            // Only elements under the root are sections; a comment there is passed over. Two
            // sections with the same name throw ArgumentException.
            foreach (XmlNode l in F_RootNode.ChildNodes)
            {
                if (l is XmlElement) F_Elements.Add(l.Name, l);
            }

        }
        /// <summary>
        /// Returns the first child element of Section named Key. A missing section is created
        /// first, even when CreateIfNot is false, and the recursive call then takes the first
        /// branch. With CreateIfNot false a missing key gives null. Example:
        /// GetKey("Db","Port",true) on &lt;Config/&gt; adds &lt;Db/&gt;, then &lt;Port&gt; with an
        /// empty text child, and returns &lt;Port&gt;.
        /// </summary>
        private XmlNode GetKey(string Section, string Key,bool CreateIfNot=false)
        {
            XmlNode SectionElement = null;
            XmlNode ResultNode;

            if (IsSectionExists(Section))
            {
                SectionElement = F_Elements[Section];

                // The indexer returns the first child element named Key, or null.
                ResultNode = SectionElement[Key];
                if (ResultNode == null && CreateIfNot)
                {
                    ResultNode = CreateKey(SectionElement, Key);
                }
                // An empty key to be written, such as <Port/>, gets a text node to hold the value.
                else if (CreateIfNot && !ResultNode.HasChildNodes)
                {
                    ResultNode.AppendChild(F_Document.CreateNode("text", Key, ""));
                }
                return ResultNode;
            }
            else
            {
                //if the section does not exist we create a new section
                CreateSection(Section);
                //we return via a recursive call
                return GetKey(Section, Key, CreateIfNot);
            }
        }
        /// <summary>
        /// Takes the first child named Key and parses its first child's value with int.Parse:
        /// &lt;Port&gt;8080&lt;/Port&gt; gives 8080, &lt;Port/&gt; or a missing section or key
        /// gives Default, and "80a" throws FormatException. Reading never creates anything.
        /// </summary>
        public int ReadInt(string Section, string Key, int Default = 0)
        {
            int Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                Result = int.Parse(Element.ChildNodes[0].Value);
                            }
                            break;
                        }
                    }

                }
            }
            return Result;
        }
        /// <summary>
        /// Example: WriteInt("Db","Port",8080) leaves
        /// &lt;Db&gt;&lt;Port&gt;8080&lt;/Port&gt;&lt;/Db&gt; in memory until Save.
        /// </summary>
        public void WriteInt(string Section, string Key, int Value)
        {
            XmlNode Element = GetKey(Section, Key,true);
            // GetKey gives every key to be written a child node, an existing empty one too.
            if (Element.HasChildNodes)
            {
                Element.ChildNodes[0].Value = Value.ToString();
            }
        }
        /// <summary>
        /// Same lookup as ReadInt with long.Parse, so values past the int range such as 5000000000
        /// come back whole.
        /// </summary>
        public long ReadInt64(string Section, string Key, int Default = 0)
        {
            long Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                Result = long.Parse(Element.ChildNodes[0].Value);
                            }
                            break;
                        }
                    }
                }
            }
            return Result;
        }
        public void WriteInt64(string Section, string Key, long Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            if (Element.HasChildNodes)
            {
                Element.ChildNodes[0].Value = Value.ToString();
            }
        }

        /// <summary>
        /// Writes the whole in-memory document to the constructor's file name, replacing its
        /// contents; a relative name resolves against the current folder at the time of this call.
        /// </summary>
        public void Save()
        {

            this.F_Document.Save(F_FileName);
        }
        /// <summary>
        /// Adds the new element both to the document and to F_Elements so later lookups find it; an
        /// existing name is left as it is.
        /// </summary>
        private void CreateSection(string SectionName)
        {
            if (!IsSectionExists(SectionName))
            {
                XmlNode E = F_Document.CreateElement(SectionName);
                this.F_RootNode.AppendChild(E);
                this.F_Elements.Add(SectionName, E);
            }
        }
        /// <summary>
        /// The empty text child lets callers set the value through ChildNodes[0] at once; the key
        /// goes after the section's existing children.
        /// </summary>
        private XmlNode CreateKey(XmlNode SectionElement, string Key)
        {
            XmlNode E = F_Document.CreateElement(Key);
            XmlNode T = F_Document.CreateNode("text", Key, "");
            E.AppendChild(T);
            SectionElement.AppendChild(E);
            return E;
        }
        /// <summary>
        /// Dictionary lookup by exact, case-sensitive name.
        /// </summary>
        public bool IsSectionExists(string SectionName)
        {
            return F_Elements.ContainsKey(SectionName);
        }
        /// <summary>
        /// Returns the text of the first node named Key, or Default when the section, key or text
        /// is missing.
        /// </summary>
        public string ReadString(string Section, string Key, string Default = "")
        {
            string ResultString = Default;
            XmlNode SectionNode;
            if (IsSectionExists(Section))
            {

                if (this.F_Elements.TryGetValue(Section, out SectionNode))
                {
                    for (int i = 0; i < SectionNode.ChildNodes.Count; i++)
                    {
                        if (SectionNode.ChildNodes[i].Name == Key)
                        {
                            if (SectionNode.ChildNodes[i].HasChildNodes)
                            {
                                return SectionNode.ChildNodes[i].ChildNodes[0].Value;
                            }
                            break;
                        }
                    }

                }
            }
            return ResultString;
        }
        public void WriteString(string Section, string Key, string Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            // GetKey has already given an empty key its text node.
            Element.ChildNodes[0].Value = Value;
        }
        /// <summary>
        /// True only when the text's first character is '1': "1" and "10" give true, while "0",
        /// "true" and "" give false.
        /// </summary>
        public bool ReadBoolean(string Section, string Key, bool Default = false)
        {
            bool Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                Result = (Element.ChildNodes[0].Value.Length > 0 && Element.ChildNodes[0].Value.ToCharArray()[0] == '1');
                            }
                            break;
                        }
                    }

                }
            }
            return Result;
        }
        /// <summary>
        /// Writes "1" or "0", the form ReadBoolean reads back.
        /// </summary>
        public void WriteBoolean(string Section, string Key, bool Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            if (Element.HasChildNodes)
            {
                Element.ChildNodes[0].Value = Value ? "1":"0";
            }
        }
        public float ReadFloat(string Section, string Key, float Default = 0)
        {
            float Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                // float.Parse and WriteFloat's ToString both follow the current
                                // culture, so "1,5" written under a comma-decimal culture reads
                                // back only under one with the same separator.
                                Result = float.Parse(Element.ChildNodes[0].Value.ToString());
                            }
                            break;
                        }
                    }

                }
            }
            return Result;
        }

        public void WriteFloat(string Section, string Key, float Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            if (Element.HasChildNodes)
            {
                Element.ChildNodes[0].Value = Value.ToString();
            }
        }

        public double ReadDouble(string Section, string Key, float Default = 0)
        {
            double Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                Result = double.Parse(Element.ChildNodes[0].Value.ToString());
                            }
                            break;
                        }
                    }

                }
            }
            return Result;
        }
        public void WriteDouble(string Section, string Key, double Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            if (Element.HasChildNodes)
            {
                Element.ChildNodes[0].Value = Value.ToString();
            }
        }
        public System.DateTime ReadDateTime(string Section, string Key,System.DateTime Default)
        {
            System.DateTime Result = Default;
            if (IsSectionExists(Section))
            {
                XmlNode SectionElement;
                if (this.F_Elements.TryGetValue(Section, out SectionElement))
                {
                    foreach (XmlNode Element in SectionElement.ChildNodes)
                    {
                        if (Element.Name == Key)
                        {
                            if (Element.HasChildNodes)
                            {
                                // Parses current-culture text; text that is not a date throws
                                // FormatException.
                                Result = System.DateTime.Parse(Element.ChildNodes[0].Value.ToString());
                            }
                            break;
                        }
                    }

                }
            }
            return Result;
        }
        public void WriteDateTime(string Section,string Key,System.DateTime Value)
        {
            XmlNode Element = GetKey(Section, Key, true);
            if (Element.HasChildNodes)
            {
                // ToString gives the culture's general format, which has no fraction of a second,
                // so milliseconds are lost when the value is read back.
                Element.ChildNodes[0].Value = Value.ToString();
            }

        }
        /// <summary>
        /// Converts the stored text with Convert.ChangeType: "8080" read as int gives 8080, but
        /// bool needs "True" or "False", so the "1" that WriteBoolean writes throws
        /// FormatException. A null section or key, or a missing section, key or text, gives
        /// default(T).
        /// </summary>
        public T ReadValue<T>(string Section,string Key)
        {
            if (Section != null && Key != null)
            {
                if (IsSectionExists(Section))
                {
                    XmlNode SectionElement;
                    if (this.F_Elements.TryGetValue(Section, out SectionElement))
                    {
                        foreach (XmlNode Element in SectionElement.ChildNodes)
                        {
                            if (Element.Name == Key)
                            {
                                if (Element.HasChildNodes)
                                {
                                    return (T)System.Convert.ChangeType( Element.ChildNodes[0].Value.ToString(),typeof(T));
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return default(T);
        }
    }

}
