/*
 * Rewrites an XML file into a copy with chosen namespace prefixes stripped, for COM callers.
 * CleanUpXML first repairs empty-prefix namespace declarations directly in the source file, then
 * loads it with XmlDocument. It sets the declaration to utf-8 and standalone no, removes selected
 * xmlns attributes from the root and saves to a temporary file. A line-by-line text pass over that
 * file turns prefixed declarations into default xmlns= declarations and drops the prefixes from
 * start and end tags. It writes the trimmed, non-blank lines to "<source>.response.xml" and
 * returns that path, or empty on failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using System.Xml;
using System.IO;

namespace PrinoRa {
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("4DB30AD9-8A32-4E70-925C-03EE53227B47")]
    [ProgId("PrinoRa.XMLCleanUp")]
    public class XMLCleanUp : IXMLCleanUp {

        /// <summary>
        /// NSPrefixList holds whitespace-separated prefixes. PreserveWhiteSpaces keeps whitespace
        /// unless it is NO, and RemoveDSigNS set to YES also drops the root's ds and xsi
        /// declarations. Codes: 0 done, 2 exception, 3 no source file given, 9 output file missing
        /// after writing.
        /// </summary>
        public string CleanUpXML(string XMLSourceFile, string NSPrefixList, string PreserveWhiteSpaces, string RemoveDSigNS, ref int ReturnCode, ref string ReturnText) {

            string result = string.Empty;
            string tmpResult = string.Empty;
            string tmpResult2 = string.Empty;
            string theLine = string.Empty;
            string strReplacement = string.Empty;
            int pos = 0;
            XmlDocument xmlDoc = null;
            XmlDeclaration xmldecl = null;
            XmlElement root = null;
            StreamReader reader = null;
            StreamWriter writer = null;

            string[] splitNsPrefixList = null;

            char[] charSplitSep = null;

            try {
                ReturnCode = 1;
                ReturnText = "Unknown Error";


                //Check if the source XML file exists
                if (XMLSourceFile.Trim() == string.Empty) {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                } else {

                    xmlDoc = new XmlDocument();
                    xmlDoc.PreserveWhitespace = PreserveWhiteSpaces.Trim().ToUpper() != "NO";

                    bool theresExtraEmptyNsDefinition = false;
                    // First removes declarations of the form xmlns:="" entirely, then turns any
                    // remaining xmlns:= into xmlns=. For example <a xmlns:=""> becomes <a >, and
                    // <a xmlns:="urn:x"> becomes <a xmlns="urn:x">. The second check reads the
                    // line after the first replacement.
                    string theReplacer = "xmlns:=\"\"";
                    string theReplacer2 = "xmlns:=";
                    string theReplacee2 = "xmlns=";
                    string[] xmlDocLines = File.ReadAllLines(XMLSourceFile.Trim());
                    for (int i = 0; i < xmlDocLines.Length; i++) {

                        string lineText = xmlDocLines[i];

                        if (lineText.IndexOf(theReplacer) >= 0) {
                            lineText = lineText.Replace(theReplacer, string.Empty);
                            theresExtraEmptyNsDefinition = true;
                            xmlDocLines[i] = lineText;
                        }
                        if (lineText.IndexOf(theReplacer2) >= 0) {
                            lineText = lineText.Replace(theReplacer2, theReplacee2);
                            theresExtraEmptyNsDefinition = true;
                            xmlDocLines[i] = lineText;
                        }

                    }

                    // The source file itself is rewritten in place, with File.WriteAllLines'
                    // default UTF-8 encoding, only when some line changed.
                    if (theresExtraEmptyNsDefinition) {
                        File.WriteAllLines(XMLSourceFile.Trim(), xmlDocLines);
                    }


                    // A file that is missing or holds malformed XML throws here and is reported as
                    // code 2.
                    xmlDoc.Load(XMLSourceFile.Trim());
                    

                    //Change the XML declaration
                    xmldecl = (XmlDeclaration)xmlDoc.FirstChild;

                    // The first child is cast to XmlDeclaration, so a file whose first node is not
                    // a declaration throws here and is reported as code 2.
                    xmldecl.Encoding = "utf-8";
                    xmldecl.Standalone = "no";

                    root = xmlDoc.DocumentElement;

                    //Remove Digital Signature namespace
                    if (RemoveDSigNS.Trim().ToUpper() == "YES") {
                        // GetAttribute returns an empty string for an absent attribute, so only
                        // declarations present on the root element are removed; those on
                        // descendants are left for the text pass.
                        if (root.GetAttribute("xmlns:ds") != string.Empty) {
                            root.RemoveAttribute("xmlns:ds");
                        }
                        if (root.GetAttribute("xmlns:xsi") != string.Empty) {
                            root.RemoveAttribute("xmlns:xsi");
                        }
                    }

                    //Remove other NSs
                    splitNsPrefixList = NSPrefixList.Trim().Split(charSplitSep);
                    foreach (string theNS in splitNsPrefixList) {
                        // Prefixes are lowered, and GetAttribute matches names exactly, so only
                        // lowercase declarations on the root are removed here.
                        strReplacement = "xmlns:" + theNS.ToLower().Trim();
                        if (root.GetAttribute(strReplacement) != string.Empty) {
                            root.RemoveAttribute(strReplacement);
                        }
                    }

                    // Both paths are derived from the source path, e.g. a.xml gives a.xml.~tmp~
                    // and a.xml.response.xml; an existing response file is overwritten.
                    tmpResult = XMLSourceFile.Trim() + ".~tmp~";
                    result = XMLSourceFile.Trim() + ".response.xml";

                    //save the output to a file
                    xmlDoc.Save(tmpResult);

                    //Removes the namespace prefixes still on the file
                    try {

                        // The reader detects the encoding from a byte order mark; the writer's
                        // UTF8Encoding() emits no byte order mark.
                        reader = new System.IO.StreamReader(tmpResult.Trim(), true);
                        try {
                            writer = new StreamWriter(result.Trim(), false, new UTF8Encoding());
                            try {

                                theLine = reader.ReadLine();
                                while (theLine != null) {

                                    foreach (string theNS in splitNsPrefixList) {

                                        strReplacement = "xmlns:" + theNS.ToLower().Trim() + "=";
                                        // Matching is on the lowered line, so prefixes are
                                        // case-insensitive; every occurrence on the line is
                                        // replaced.
                                        pos = theLine.ToLower().IndexOf(strReplacement);
                                        while (pos > -1) {
                                            theLine = theLine.Substring(0, pos) + "xmlns=" + theLine.Substring(pos + strReplacement.Length);
                                            pos = theLine.ToLower().IndexOf(strReplacement, pos);
                                        }

                                        // Example with prefix ns: <ns:NFe xmlns:ns="urn:x">
                                        // becomes <NFe xmlns="urn:x"> after the first two loops,
                                        // and </ns:NFe> becomes </NFe> in the third. Each search
                                        // resumes at pos, because the replacement is shorter than
                                        // the match.
                                        strReplacement = "<" + theNS.ToLower().Trim() + ":";
                                        pos = theLine.ToLower().IndexOf(strReplacement);
                                        while (pos > -1) {
                                            theLine = theLine.Substring(0, pos) + "<" + theLine.Substring(pos + strReplacement.Length);
                                            pos = theLine.ToLower().IndexOf(strReplacement, pos);
                                        }

                                        strReplacement = "</" + theNS.ToLower().Trim() + ":";
                                        pos = theLine.ToLower().IndexOf(strReplacement);
                                        while (pos > -1) {
                                            theLine = theLine.Substring(0, pos) + "</" + theLine.Substring(pos + strReplacement.Length);
                                            pos = theLine.ToLower().IndexOf(strReplacement, pos);
                                        }

                                    }

                                    // A line that is exactly <NFe> after trimming, in any case,
                                    // gets the fixed namespace declaration written in.
                                    if (theLine.Trim().ToLower() == "<NFe>".ToLower()) {
                                        theLine = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">";
                                    }

                                    // Each line is trimmed and blank lines are dropped, so
                                    // indentation is lost and text spanning several lines loses
                                    // its edge spaces.
                                    if (theLine.Trim() != string.Empty) {
                                        writer.WriteLine(theLine.Trim());
                                    }


                                    theLine = reader.ReadLine();
                                }

                            } finally {
                                // Success is judged only by the output file existing after Close.
                                // If the loop threw, this still sets code 0, but the outer catch
                                // then overwrites it with 2 and clears the path.
                                writer.Close();

                                if (File.Exists(result)) {
                                    ReturnCode = 0;
                                    ReturnText = string.Empty;
                                    tmpResult2 = result;
                                } else {
                                    ReturnCode = 9;
                                    ReturnText = string.Format("Response XML file [{0}] write error, or you don't have sufficient rights on it", result);
                                }

                            }
                        } finally {
                            reader.Close();
                        }
                    } finally {
                        // The temp file is removed whether or not the rewrite succeeded, once it
                        // has been saved.
                        if (System.IO.File.Exists(tmpResult)) {
                            System.IO.File.Delete(tmpResult);
                        }
                    }

                }

            } catch (Exception ex) {
                tmpResult2 = string.Empty;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(CleanUp Xml)", ex);
            }

            // Holds the output path only when the output file was confirmed to exist; otherwise it
            // is empty.
            return tmpResult2;
        }



    }
}
