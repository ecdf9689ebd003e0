/*
 * Validates an XML file against one XSD schema and writes an XML report of the validation problems
 * to a new temporary file, returning that file's path. ValidateXml first checks both paths, then
 * streams the file through a validating reader. The reader's event handler appends one Error
 * element per problem to a shared buffer and counter. Those two fields are reset at the start of
 * each run and then wrapped into the saved report.
 */
namespace PrinoRa
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Xml.Schema;

    [ProgId("PrinoRa.XmlSchemaValidate"), ClassInterface(ClassInterfaceType.None), Guid("35756F31-36DD-4D52-9811-E2DEBC8D4D32")]
    public class XmlSchemaValidate : IXmlSchemaValidate
    {
        private EncodingHelper Cnv = new EncodingHelper();
        /// <summary>
        /// Running error count and concatenated Error elements. Both are filled by the handler
        /// during one ValidateXml call and cleared before the next.
        /// </summary>
        private int xmlErrors = 0;
        private string xmlStrBuffer = string.Empty;

        private void readerValidationEventHandler(object sender, ValidationEventArgs e)
        {
            this.xmlErrors++;
            this.xmlStrBuffer = this.xmlStrBuffer + "<Error number=\"" + this.xmlErrors.ToString() + "\" line=\"" + e.Exception.LineNumber.ToString() + "\" column=\"" + e.Exception.LinePosition.ToString() + "\" >" + this.Cnv.XMLString(e.Exception.Message) + "</Error>";
        }

        /// <summary>
        /// Codes: 3 for an empty or missing XML path, 16 for an empty or missing XSD path, 0 once
        /// validation completes, and 2 on any exception. The report path is returned only with code
        /// 0, otherwise an empty string.
        /// </summary>
        public string ValidateXml(string xmlFileName, string xsdFileName, string nameSpace, ref int ReturnCode, ref string ReturnText)
        {
            string path = string.Empty;
            string xml = string.Empty;
            XmlDocument document = null;
            XmlValidatingReader reader = null;
            XmlSchemaCollection newSchemaSet = null;
            
            try
            {
                ReturnCode = 1;
                ReturnText = "Unknown Error";
                if (xmlFileName.Trim() == string.Empty)
                {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                }
                else if (!File.Exists(xmlFileName.Trim()))
                {
                    ReturnCode = 3;
                    ReturnText = string.Format("Source XML file [{0}] not found, or you don't have sufficient rights on it", xmlFileName.Trim());
                }
                else if (xsdFileName.Trim() == string.Empty)
                {
                    ReturnCode = 0x10;
                    ReturnText = "Source XSD file not specified";
                }
                else if (!File.Exists(xsdFileName.Trim()))
                {
                    ReturnCode = 0x10;
                    ReturnText = string.Format("Source XSD file [{0}] not found, or you don't have sufficient rights on it", xsdFileName.Trim());
                }
                else
                {
                    this.xmlStrBuffer = string.Empty;
                    this.xmlErrors = 0;
                    using (reader = new XmlValidatingReader(new XmlTextReader(new StreamReader(xmlFileName.Trim()))))
                    {
                        // A resolver that knows no resource stops the reader from fetching
                        // external DTDs or entities; under Mono a null one drops the schemas too.
                        reader.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver(System.Xml.Resolvers.XmlKnownDtds.None);
                        newSchemaSet = new XmlSchemaCollection();
                        newSchemaSet.Add(nameSpace, xsdFileName);
                        reader.Schemas.Add(newSchemaSet);
                        reader.ValidationEventHandler += new ValidationEventHandler(this.readerValidationEventHandler);
                        // Reading to the end is what drives validation. Schema problems arrive
                        // through the handler instead of stopping the loop, so the body stays
                        // empty.
                        while (reader.Read())
                        {
                        }
                    }
                    // Zero means the check ran, not that the document is valid; the report's
                    // ErrorCount says that.
                    ReturnCode = 0;
                    ReturnText = string.Empty;
                    xml = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" standalone=\"no\" ?>" + Environment.NewLine + "<XmlValidationResults>" + Environment.NewLine + "<ErrorCount>" + this.xmlErrors.ToString() + "</ErrorCount>" + Environment.NewLine + "<Errors>" + Environment.NewLine + this.xmlStrBuffer + Environment.NewLine + "</Errors>" + Environment.NewLine + "</XmlValidationResults>";
                    path = Path.GetTempFileName();
                    document = new XmlDocument();
                    // Loading the text into a document before saving means the report must parse
                    // as XML before anything is written to the temporary file.
                    document.LoadXml(xml);
                    document.Save(path);
                }
            }
            catch (Exception exception)
            {
                // Any exception, such as malformed XML met while reading, clears the path so
                // callers get an empty string with code 2.
                path = string.Empty;
                ReturnCode = 2;
                ReturnText = ExceptionAnalyzer.MsgBuilder("(Xml Schema Validation)", exception);
            }
            return path;
        }
    }
}
