/*
 * Static helpers shared across the application: resolving paths beside this library's own
 * assembly, copying streams in chunks, checking that a dotted field path names a feature in a
 * template XML, and bumping version attributes in a build info file. The template check has two
 * steps: ConstructXPath turns the dotted path into an XPath over nested feature and target
 * elements, then IsValidSimpPath runs that XPath against the parsed template. The two static
 * properties hold process-wide settings that every caller shares and can overwrite.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using System.Xml;
using MinoTia.DocumentManagement;
using File = System.IO.File;


namespace MinoTia.aFine.Utils
{
    public class Util
    {
        /// <summary>
        /// Selects the backing store recorded in FileService; FileSistem is the first member, so it
        /// is the value an unset field holds.
        /// </summary>
        public enum FileServiceType
        {
            FileSistem,
            Rlus,
        }

        /// <summary>
        /// Process-wide and unsynchronized: every caller reads and writes the same context through
        /// FileServiceDMContext, which returns null until something sets it.
        /// </summary>
        private static DMContext _context;

        private static FileServiceType _fileServiceType;

        public static DMContext FileServiceDMContext
        {
            get { return Util._context; }
            set { Util._context = value; }
        }
        
        public static FileServiceType FileService
        {
            get { return Util._fileServiceType; }
            set { Util._fileServiceType = value; }
        }

        /// <summary>
        /// Builds the path by plain concatenation onto the folder of the assembly that contains
        /// this code, keeping its trailing directory separator, without normalizing; with the assembly at
        /// C:\app\x.dll, "data\a.xml" becomes C:\app\data\a.xml.
        /// </summary>
        public static string GetAbsolutePath(string relativePath)
        {
            if (relativePath == null)
            {
                return null;
            }
           string path = Assembly.GetExecutingAssembly().Location;
           string tmpPath = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar) +1);
           string newPath = tmpPath + relativePath;
           return newPath;
        }

        /// <summary>
        /// Copies from the source's current position until Read returns zero, 4096 bytes at a time,
        /// writing only the count actually read; neither stream is rewound, flushed or closed, so
        /// the caller still owns both.
        /// </summary>
        public static void CopyStream(Stream source, Stream target)
        {
            byte[] buf = new byte[4096];
            int len = 0;
            while ((len = source.Read(buf, 0, buf.Length)) > 0)
            {
                target.Write(buf, 0, len);
            }
        }


        public static bool IsValidSimpPath(string template, string simpPath, bool isList)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops the parser from fetching any external DTD or entity the
            // template refers to.
            doc.XmlResolver = null;
            doc.LoadXml(template);

            XmlNamespaceManager xmlnsMgr = new XmlNamespaceManager(doc.NameTable);
            // XPath 1.0 has no default namespace, so template elements are addressed through the
            // prefix "default" bound to the template namespace; unprefixed names would match
            // nothing.
            xmlnsMgr.AddNamespace("default", "uri:hl7.org::template");

            // Only existence matters, so any match returns true; a malformed template makes
            // LoadXml throw instead of returning false.
            XmlNode node = doc.SelectSingleNode(Util.ConstructXPath(simpPath, isList), xmlnsMgr);

            if (node == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same check as the list overload, except that the last feature must also have a datatype
        /// attribute equal to dataType.
        /// </summary>
        public static bool IsValidSimpPath(string template, string simpPath, string dataType)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(template);

            XmlNamespaceManager xmlnsMgr = new XmlNamespaceManager(doc.NameTable);
            xmlnsMgr.AddNamespace("default", "uri:hl7.org::template");

            XmlNode node = doc.SelectSingleNode(Util.ConstructXPath(simpPath, dataType), xmlnsMgr);

            if (node == null)
            {
                return false;
            }

            return true;
        }

        public static string ConstructXPath(string simpPath, bool isList)
        {
            StringBuilder xpath = new StringBuilder("/default:Template/default:model");
            // A segment that is empty or exactly "List" reaches FirstLetterToLower as an empty
            // string, which throws.
            string[] features = simpPath.Split(new char[] { '.' });
            for (int i = 0; i < features.Length; i++)
            {
                xpath.Append("/default:feature[@name='");
                if (features[i].EndsWith("List"))
                {
                    xpath.Append(FirstLetterToLower(features[i].Substring(0, features[i].Length - 4)));
                }
                else
                {
                    xpath.Append(FirstLetterToLower(features[i]));
                }

                if (i != features.Length - 1)
                {
                    xpath.Append("']/default:target");
                }
                else
                {
                    if (isList)
                    {
                        xpath.Append("' and @max > 1]");
                    }
                    else
                    {
                        xpath.Append("']");
                    }
                }
            }
            return xpath.ToString();
        }

        public static string ConstructXPath(string simpPath, string dataType)
        {
            StringBuilder xpath = new StringBuilder("/default:Template/default:model");
            string[] features = simpPath.Split(new char[] { '.' });
            for (int i = 0; i < features.Length; i++)
            {
                xpath.Append("/default:feature[@name='");
                if (features[i].EndsWith("List"))
                {
                    xpath.Append(FirstLetterToLower(features[i].Substring(0, features[i].Length - 4)));
                }
                else
                {
                    xpath.Append(FirstLetterToLower(features[i]));
                }

                if (i != features.Length - 1)
                {
                    xpath.Append("']/default:target");
                }
                else
                {
                    xpath.Append("' and @datatype = '" + dataType + "']");
                }
            }
            return xpath.ToString();
        }
 
        /// <summary>
        /// Lowers the letter with the current culture's rules; an empty string throws because
        /// Substring(0, 1) needs one character.
        /// </summary>
        public static string FirstLetterToLower(string s)
        {
            return s.Substring(0, 1).ToLower() + s.Substring(1);
        }

        private static string IncrementAssemblyVersion(Match match, string assemblyString)
        {
            int newVersionNumber = int.Parse(match.Result("$1") + match.Result("$2") + match.Result("$3") + match.Result("$4")) + 1;
            string strNumber = newVersionNumber.ToString().PadLeft(4, '0');
            string first = strNumber.Substring(0, strNumber.Length - 3);
            string second = strNumber.Substring(strNumber.Length - 3, 1);
            string third = strNumber.Substring(strNumber.Length - 2, 1);
            string fourth = strNumber.Substring(strNumber.Length - 1, 1);
            string newVersionString = first + "." + second + "." + third + "." + fourth;
            return assemblyString + "(\"" + newVersionString + "\")";
        }

        /// <summary>
        /// Method that will read version number from given assembly info file and increment the 4-th number.
        /// Function is used for increasing assembly and file version number. 
        /// </summary>
        /// <param name="assemblyInfoFile"></param>
        /// <returns></returns>
        public static string IncrementAssemblyVersion(string assemblyInfoFile)
        {
            // read full file content
            if (!File.Exists(assemblyInfoFile)) return string.Empty;

            // The whole file is read into memory so that both attributes can be rewritten with a
            // single write.
            string input;
            using (var inputFileReader = new StreamReader(assemblyInfoFile)) input = inputFileReader.ReadToEnd();
            string rez = string.Empty;

            string output = null;
            if (!string.IsNullOrEmpty(input))
            {
                // Matches a major part of any length followed by three single digits; this pass
                // cannot touch AssemblyFileVersion because that name does not contain
                // AssemblyVersion.
                var regex = new Regex(@"AssemblyVersion\(\""(\d+)\.(\d).(\d).(\d)\""\)", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                // rez keeps the replacement text of the latest match, so the method returns the
                // new file version if one was found, else the new assembly version, else an empty
                // string.
                output = regex.Replace(input, match => { rez = IncrementAssemblyVersion(match, "AssemblyVersion"); return rez; });

                regex = new Regex(@"AssemblyFileVersion\(\""(\d+)\.(\d).(\d).(\d)\""\)", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                output = regex.Replace(output, match => { rez = IncrementAssemblyVersion(match, "AssemblyFileVersion"); return rez; });
            }


            // write the content back to the file
            if (!string.IsNullOrEmpty(output))
                using (var outputFileWriter = new StreamWriter(assemblyInfoFile, false))
                    outputFileWriter.Write(output);
            // By now the file has been rewritten whenever it had content, left unchanged if
            // nothing matched; a missing file returned empty earlier and nothing was created.
            return rez;

        }
    }
}
