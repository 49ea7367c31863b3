using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace AdpmapToVCDScript
{
    /// <summary>
    /// The application.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Startet die Anwendung
        /// </summary>
        /// <returns>Gibt 0 bei Erfolg zurück, sonst 1</returns>
        static int Main(string[] args)
        {
            // is there any parameter?
            if (args == null || args.Count() == 0)
            {
                Console.WriteLine("Please drop an adaptation map file (csv) onto AdpmapToVCDScript.exe");
                // Waits for Enter so the console window stays open when the tool is started by
                // dropping a file onto it.
                Console.ReadLine();
            }
            else
            {
                // Dateiname valide?
                if (!Regex.IsMatch(Path.GetFileName(args[0]), @"^adpmap-[0-9a-zA-Z]{2}"))
                {
                    Console.WriteLine("File name has to start with adpmap-UNITADRESS...");
                    Console.ReadLine();
                    return (1);
                }
                // Get the arguments
                string[] adpmap = File.ReadAllLines(args[0], Encoding.Default);
                // 8 is the length of the path separator followed by "adpmap-", so this takes the two
                // characters after it as the unit address.
                string steuergeraetsadresse = args[0].Substring(args[0].LastIndexOf(Path.DirectorySeparatorChar + "adpmap-") + 8, 2); // The unit address
                string filename = args[0].Substring(args[0].LastIndexOf(Path.DirectorySeparatorChar) + 1);                          // The VCDB file name of the output file
                // is this really an adaptation csv?
                if (!isAdpMap(adpmap))
                {
                    Console.WriteLine("No valid adpmap. Exiting.");
                    Console.ReadLine();
                    return (1);
                }
                // Genrate VCDS VSC 1.0 commands
                string vcd = "StartVCDS()\r\nOpenUnit(\"" + steuergeraetsadresse + "\")\r\n;LoginToUnit(\"xxxx\") ;Login? Remove the semicolon if it is necessary\r\n;Do not use this batch command in normal scripts!\r\n;Das Batch-Kommando nicht in gewöhnlichen Skripts benutzen!\r\n";
                // Data lines are read from index 7 onward, past the header lines.
                for (int line = 7; line < adpmap.Length; line++)
                {
                    // Only channel lines with an IDE, MAS or ENG prefix, 2 to 10 digits and at
                    // least two commas are turned into commands. All other lines are ignored.
                    if (Regex.IsMatch(adpmap[line], @"^(IDE|MAS|ENG)[0-9]{2,10}.+,.+,") == true)
                    {// Is this a valid content line?
                        string kanal = adpmap[line].Substring(0, adpmap[line].IndexOf(",")); // the name of the adaptation channel
                        // Takes the text between the first and the last comma and trims trailing
                        // spaces. For example, in "IDE00001,Value  ,x" the first comma is at 8 and
                        // the last at 16, so the length is 16 - 8 - 1 = 7, giving "Value  " and
                        // then "Value". The regex above guarantees at least two commas.
                        string kanalwert = adpmap[line].Substring(adpmap[line].IndexOf(",") + 1, adpmap[line].LastIndexOf(',') - adpmap[line].IndexOf(",") + 1 - 2).TrimEnd(' '); // the value of the adaptation channel. Exact read: from first comma to the last but one comma and eliminate whitespaces from the end of the value
                        vcd = vcd + "BatchChangeAdpChannel(\"" + kanal + "\",\"" + kanalwert + "\")\r\n";
                        Console.WriteLine(kanalwert);
                    }
                }
                // Create a VCDS script file with one BatchCHangeAdpChannel line (or VSC 1.0 equivalent) per value
                VCDScripterFile vsc = new VCDScripterFile("AdpmapToVCDScript", DateTime.Now.ToString("yyyyMMddHHmmssffff"), "Created by AdpmapToVCDscript for file " + filename, vcd, "");
                // The output keeps the input file name, including its adpmap- prefix and unit
                // address, adds ".vsf", and is written next to the executable.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + filename + ".vsf", VCDScripterFile.GetXMLFromObject(vsc), Encoding.UTF8);
            }

            // return success
            return (0);
        }

        /// <summary>
        /// Checks if the content is a valid adpmap file
        /// </summary>
        /// <param name="content">A string array with the contents of the file</param>
        /// <returns>True if valid</returns>
        private static bool isAdpMap(string[] content)
        {
            // Fewer than six lines cannot hold the header, and the loop below would run past the
            // end of the array.
            if (content.Length < 6)
                return (false);
            for (int i = 0; i < 6; i++)
            {
                // The empty check must come first, because First() throws on an empty string.
                if (content[i].Length == 0 || content[i].First() != ';')
                    return (false);
            }
            return (true);
        }
    }

    /// <summary>
    /// UTF8 override for an XML serializer
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default, so the XML declaration would say utf-16. This
        /// makes the declaration say utf-8, matching the encoding the file is written in.
        /// </summary>
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    /// <summary>
    /// Class with a VSF (VCDScripter/VCDScriptHost file) format
    /// </summary>
    public class VCDScripterFile
    {
        /// <summary>XML element including CDATA section</summary>
        public class CDATA : IXmlSerializable
        {
            private string text;

            /// <summary>
            /// XmlSerializer needs a parameterless constructor to deserialize.
            /// </summary>
            public CDATA()
            {
            }

            public CDATA(string text)
            {
                this.text = text;
            }

            public string Text
            {
                get { return text; }
            }

            System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
            {
                return null;
            }

            void IXmlSerializable.ReadXml(XmlReader reader)
            {
                this.text = reader.ReadElementContentAsString();
            }

            void IXmlSerializable.WriteXml(XmlWriter writer)
            {
                // CDATA keeps the script's quotes and line breaks unescaped. XmlTextWriter throws
                // if the text contains "]]>".
                writer.WriteCData(text);
            }
        }

        private CDATA scriptContent;
        /// <summary>
        /// Type points the serializer at CDATA's IXmlSerializable implementation instead of
        /// serializing it as an ordinary class.
        /// </summary>
        [XmlElement("ScriptContent", Type = typeof(CDATA))]
        public CDATA ScriptContent
        {
            get { return scriptContent; }
            set { scriptContent = value; }
        }
        public string Author;
        public string DateTime;
        public string Comment;
        public string Hash;

        /// <summary>
        /// Non-argument constructor
        /// </summary>
        public VCDScripterFile()
        { }

        /// <summary>
        /// Paramter constructor for a VCDScriptHOst file
        /// </summary>
        /// <param name="author"></param>
        /// <param name="datetime"></param>
        /// <param name="comment"></param>
        /// <param name="scriptContent"></param>
        /// <param name="hash"></param>
        public VCDScripterFile(string author, string datetime, string comment, string scriptContent, string hash)
        {
            this.Author = author;
            this.DateTime = datetime;
            this.Comment = comment;
            this.ScriptContent = new CDATA(scriptContent);
            this.Hash = hash;
        }


        /// <summary>
        /// XML-String from any kind of XML-Objects.
        /// </summary>
        /// <param name="o">XML-Object that should be XML-Serialized</param>
        /// <returns>XML-String for the passed object</returns>
        public static string GetXMLFromObject(object o)
        {
            StringWriter sw = new Utf8StringWriter();
            XmlTextWriter tw = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                tw = new XmlTextWriter(sw);
                serializer.Serialize(tw, o);

            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the stack trace to this method.
                throw ex;
            }
            finally
            {
                sw.Close();

                if (tw != null)
                {
                    tw.Close();
                }
            }
            // StringWriter keeps its buffer after Close, so ToString still returns the XML.
            return sw.ToString();
        }

        /// <summary>
        /// XML to Type.
        /// </summary>
        /// <param name="xml">string of the XML</param>
        /// <returns>Returns the contentent of the XML as a VSFFile object</returns>
        public static VCDScripterFile XmlToObject(string xml)
        {
            StringReader stringReader = null;
            XmlSerializer serializer = null;
            XmlTextReader xmlReader = null;
            VCDScripterFile obj = null;
            try
            {
                stringReader = new System.IO.StringReader(xml);
                serializer = new XmlSerializer(typeof(VCDScripterFile));
                xmlReader = new XmlTextReader(stringReader);
                obj = (VCDScripterFile)serializer.Deserialize(xmlReader);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                if (stringReader != null)
                {
                    stringReader.Close();
                }
            }
            return obj;
        }
    }
}
