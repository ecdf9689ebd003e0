/*
 * Counts the valid XML-DSig signatures in a file, for COM callers. CheckXMLSignature finds every
 * Signature element in the XML-DSig namespace and verifies each against the certificate from its
 * own KeyInfo. It returns how many passed, with the total found reported in SignaturesFound.
 * ReturnCode 0 means the check ran, not that all signatures passed, so callers compare the result
 * with SignaturesFound.
 */
using System;
using System.Runtime.InteropServices;

using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace PrinoRa {
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6BC6257E-FA92-427C-9259-095A9E63E377")]
    [ProgId("PrinoRa.IXMLSignatureCheck")]
    public class XMLSignatureCheck : IXMLSignatureCheck {

        /// <summary>
        /// Matched together with the XML-DSig namespace, so same-named elements in other namespaces
        /// are not counted.
        /// </summary>
        private const string DEFAULT_SIGNATURE_ELEMENT_NAME = "Signature";

        public int CheckXMLSignature(string XMLSourceFile, string PreserveWhiteSpaces, ref int SignaturesFound, ref int ReturnCode, ref string ReturnText) {

            XmlDocument doc = null;
            SignedXml signedXml = null;
            XmlNodeList nodes = null;
            XmlElement element = null;
            X509Certificate2 signer = null;

            int TotalCheckedOK = 0;

            try {
                ReturnCode = 1;
                ReturnText = "Unknown Error";

                // Reset first so every error path reports zero signatures found.
                SignaturesFound = 0;

                //Check if the source XML file exists
                if (XMLSourceFile.Trim() == string.Empty) {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                } else if (!System.IO.File.Exists(XMLSourceFile.Trim())) {
                    ReturnCode = 3;
                    ReturnText = string.Format("Source XML file [{0}] not found, or you don't have sufficient rights on it", XMLSourceFile.Trim());
                } else {

                    doc = new XmlDocument();
                    doc.PreserveWhitespace = PreserveWhiteSpaces.Trim().ToUpper() != "NO";

                    doc.Load(XMLSourceFile.Trim());

                    nodes = doc.GetElementsByTagName(DEFAULT_SIGNATURE_ELEMENT_NAME, SignedXml.XmlDsigNamespaceUrl);
                    if (nodes == null || nodes.Count < 1) {
                        ReturnCode = 7;
                        ReturnText = string.Format("XML element [{0}] not found in XML source file [{1}]", DEFAULT_SIGNATURE_ELEMENT_NAME, XMLSourceFile.Trim());
                    } else {

                        SignaturesFound = nodes.Count;

                        foreach (XmlNode node in nodes) {

                            element = (XmlElement)node;

                            // Each SignedXml is bound to the whole document, so the signature's
                            // references resolve against all of it.
                            signedXml = new SignedXml(doc);
                            signedXml.LoadXml(element);

                            signer = null;
                            foreach (KeyInfoClause clause in signedXml.KeyInfo) {
                                // The first certificate of an X509Data clause is used, and a later
                                // clause overwrites an earlier one; a signature without such a
                                // clause leaves signer null and counts as failed.
                                if (clause is KeyInfoX509Data && ((KeyInfoX509Data)clause).Certificates != null)
                                    signer = (X509Certificate2)((KeyInfoX509Data)clause).Certificates[0];
                            }

                            // Verifies with the certificate carried in the signature's KeyInfo,
                            // which must chain to a trusted root and not be revoked; a bare key
                            // verifies nothing.
                            if (signer != null && signedXml.CheckSignature(signer, false))
                                TotalCheckedOK++;

                        }

                        // Set even when no signature verified; the return value carries the
                        // outcome.
                        ReturnCode = 0;
                        ReturnText = string.Empty;

                    }


                }

            } catch (Exception ex) {
                // An exception mid-loop discards the count so far and returns 0 with code 2, while
                // SignaturesFound keeps its value.
                TotalCheckedOK = 0;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(Xml Signature Check)", ex);
            }

            return TotalCheckedOK;
        }
    }
}
