/*
 * Builds XML reports of X.509 certificates for COM callers and saves each report to a new
 * temporary file. ListWinCertificates walks the My store, and optionally the Disallowed store, of
 * both the CurrentUser and LocalMachine locations. ExtractWinCertificate instead reads the
 * certificates embedded in the XML-DSig Signature elements of a given file. Both methods build the
 * report as concatenated text, with each certificate fragment coming from
 * WinCertificatesStore.CertificateToXMLText, then reparse it with XmlDocument before saving, so
 * any malformed fragment surfaces as an exception. Results come back through ReturnCode and
 * ReturnText, and on failure the returned path is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace PrinoRa {
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F93E536E-6505-4F1F-865A-A88DAAF6275D")]
    [ProgId("PrinoRa.WinCertificates")]
    public class WinCertificates : IWinCertificates {

        /// <summary>
        /// Applied only when ListMode is blank. Any mode other than DETAILED gives the plain
        /// listing, so this value just has to differ from DETAILED.
        /// </summary>
        private const string DEFAULT_LIST_MODE = "SIMPLE";
        /// <summary>
        /// Local name of the XML-DSig element to find; it is matched together with
        /// SignedXml.XmlDsigNamespaceUrl, so same-named elements in other namespaces are ignored.
        /// </summary>
        private const string DEFAULT_SIGNATURE_ELEMENT_NAME = "Signature";

        /// <summary>
        /// Returns a &lt;My&gt; section and, only when InclDisalloweds is true, a following
        /// &lt;Disallowed&gt; section, as text rather than nodes. An empty store still yields its
        /// wrapper tags, e.g. "&lt;My&gt;" and "&lt;/My&gt;" each followed by a newline.
        /// </summary>
        private string GetCertsXMLDetails(StoreLocation storeLocation, bool InclDisalloweds, bool Detailed) {

            WinCertificatesStore winCertificatesStore = new WinCertificatesStore();

            X509Certificate2Collection certs;
            string certsXMLDetails = string.Empty;

            certsXMLDetails = certsXMLDetails + "<My>" + Environment.NewLine;
            certs = winCertificatesStore.ListCertificatesOnStore(storeLocation, StoreName.My);
            foreach (X509Certificate2 cert in certs) {
                certsXMLDetails += winCertificatesStore.CertificateToXMLText(cert, Detailed);
            }
            certsXMLDetails = certsXMLDetails + "</My>" + Environment.NewLine;

            if (InclDisalloweds) {
                certsXMLDetails = certsXMLDetails + "<Disallowed>" + Environment.NewLine;
                certs = winCertificatesStore.ListCertificatesOnStore(storeLocation, StoreName.Disallowed);
                foreach (X509Certificate2 cert in certs) {
                    certsXMLDetails += winCertificatesStore.CertificateToXMLText(cert, Detailed);
                }
                certsXMLDetails = certsXMLDetails + "</Disallowed>" + Environment.NewLine;
            }

            return certsXMLDetails;
        }

        /// <summary>
        /// Wraps one certificate, always in detailed form, in a &lt;My&gt; section so extracted
        /// certificates share the layout of the store listing.
        /// </summary>
        private string GetCertsXMLDetails(X509Certificate2 Cert) {

            WinCertificatesStore winCertificatesStore = new WinCertificatesStore();
            string certsXMLDetails = string.Empty;

            certsXMLDetails = certsXMLDetails + "<My>" + Environment.NewLine;
            certsXMLDetails += winCertificatesStore.CertificateToXMLText(Cert, true);
            certsXMLDetails = certsXMLDetails + "</My>" + Environment.NewLine;

            return certsXMLDetails;
        }


        /// <summary>
        /// ListMode and IncludeDisallowedCerts are compared after Trim and ToUpper, so " detailed "
        /// and "yes" match. Returns the path of the saved temp file, or empty after any exception,
        /// including the one a null argument raises in Trim.
        /// </summary>
        public string ListWinCertificates(string ListMode, string IncludeDisallowedCerts, ref int ReturnCode, ref string ReturnText) {

            string result = string.Empty;

            string xmlFormatedResult = string.Empty;
            string xmlContent = string.Empty;

            bool DetailedList = false;
            bool InclDisalloweds = false;

            XmlDocument xmlDoc = null;

            try {
                ReturnCode = 1;
                ReturnText = "Unknown Error";

                if (ListMode.Trim() == string.Empty) ListMode = DEFAULT_LIST_MODE;

                DetailedList = ListMode.Trim().ToUpper() == "DETAILED";
                InclDisalloweds = IncludeDisallowedCerts.Trim().ToUpper() == "YES";

                // Resulting layout: WindowsInstalledCertificates holds CurrentUserStore then
                // LocalMachineStore, each holding the sections built by GetCertsXMLDetails.
                xmlContent = "<WindowsInstalledCertificates>" + Environment.NewLine;
                xmlContent = xmlContent + "<CurrentUserStore>" + Environment.NewLine;
                xmlContent += GetCertsXMLDetails(StoreLocation.CurrentUser, InclDisalloweds, DetailedList);
                xmlContent = xmlContent + "</CurrentUserStore>" + Environment.NewLine;
                xmlContent = xmlContent + "<LocalMachineStore>" + Environment.NewLine;
                xmlContent += GetCertsXMLDetails(StoreLocation.LocalMachine, InclDisalloweds, DetailedList);
                xmlContent = xmlContent + "</LocalMachineStore>" + Environment.NewLine;
                xmlContent = xmlContent + "</WindowsInstalledCertificates>" + Environment.NewLine;

                // Set before the document is parsed and saved; if LoadXml or Save throws, the
                // catch replaces these with code 2 and clears the returned path.
                ReturnCode = 0;
                ReturnText = string.Empty;

                // XmlDocument.Save to a path encodes the output per this declaration, so the file
                // is written as iso-8859-1.
                xmlFormatedResult = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" standalone=\"no\" ?>" + Environment.NewLine + xmlContent;

                // GetTempFileName creates an empty, uniquely named file and returns its path; Save
                // then overwrites that file.
                result = Path.GetTempFileName();

                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlFormatedResult);
                xmlDoc.Save(result);

            } catch (Exception ex) {
                result = string.Empty;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(List Win Certificates)", ex);
            }

            return result;
        }


        /// <summary>
        /// Reports one certificate per signature whose KeyInfoX509Data clause carries exactly one
        /// certificate. Signatures with none or several are skipped silently, so the report can
        /// list fewer entries than Signature elements, or none. Codes: 0 done, 2 exception, 3
        /// source file blank or not found, 7 no Signature element.
        /// </summary>
        public string ExtractWinCertificate(string XMLSourceFile, string PreserveWhiteSpaces, ref int ReturnCode, ref string ReturnText) {

            string result = string.Empty;

            string xmlFormatedResult = string.Empty;
            string xmlContent = string.Empty;

            XmlDocument xmlSigDoc = null;
            XmlDocument xmlDoc = null;
            SignedXml signedXml = null;
            XmlNodeList nodes = null;
            XmlElement element = null;
            X509Certificate2 cert = null;

            try {
                ReturnCode = 1;
                ReturnText = "Unknown Error";

                //Check if the source XML file exists
                if (XMLSourceFile.Trim() == string.Empty) {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                } else if (! System.IO.File.Exists(XMLSourceFile.Trim())) {
                    ReturnCode = 3;
                    ReturnText = string.Format("Source XML file [{0}] not found, or you don't have sufficient rights on it", XMLSourceFile.Trim());
                } else {

                    xmlDoc = new XmlDocument();
                    // Whitespace is kept unless the argument is exactly NO after trimming, in any
                    // case.
                    xmlDoc.PreserveWhitespace = PreserveWhiteSpaces.Trim().ToUpper() != "NO";

                    xmlDoc.Load(XMLSourceFile.Trim());

                    nodes = xmlDoc.GetElementsByTagName(DEFAULT_SIGNATURE_ELEMENT_NAME, SignedXml.XmlDsigNamespaceUrl);
                    if (nodes == null || nodes.Count < 1) {
                        ReturnCode = 7;
                        ReturnText = string.Format("XML element [{0}] not found in XML source file [{1}]", DEFAULT_SIGNATURE_ELEMENT_NAME, XMLSourceFile.Trim());
                    } else {

                        xmlContent = "<WindowsInstalledCertificates>" + Environment.NewLine;
                        xmlContent = xmlContent + "<SignedXmlFile>" + Environment.NewLine;

                        foreach (XmlNode node in nodes) {

                            element = (XmlElement)node;

                            // A fresh SignedXml per element; LoadXml throws on a malformed
                            // Signature element, which ends the whole extraction with code 2.
                            signedXml = new SignedXml(xmlDoc);
                            signedXml.LoadXml(element);

                            // Reset for each signature so an earlier signature's certificate is
                            // not reported again.
                            cert = null;
                            foreach (KeyInfoClause clause in signedXml.KeyInfo) {

                                if (clause is KeyInfoX509Data) {
                                    KeyInfoX509Data x509Data = clause as KeyInfoX509Data;
                                    // When several X509Data clauses each hold one certificate,
                                    // later clauses overwrite cert, so the last one is reported.
                                    if (x509Data.Certificates != null && x509Data.Certificates.Count == 1)
                                        cert = (X509Certificate2)x509Data.Certificates[0];
                                }
                            }

                            if (cert != null) {
                                xmlContent += GetCertsXMLDetails(cert);
                            }

                        }

                        xmlContent = xmlContent + "</SignedXmlFile>" + Environment.NewLine;
                        xmlContent = xmlContent + "</WindowsInstalledCertificates>" + Environment.NewLine;

                        // Reaching here with zero usable certificates still succeeds and writes a
                        // report with an empty SignedXmlFile element.
                        ReturnCode = 0;
                        ReturnText = string.Empty;

                        xmlFormatedResult = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" standalone=\"no\" ?>" + Environment.NewLine + xmlContent;

                        result = Path.GetTempFileName();

                        xmlSigDoc = new XmlDocument();
                        xmlSigDoc.LoadXml(xmlFormatedResult);
                        xmlSigDoc.Save(result);

                    }

                }

            } catch (Exception ex) {
                result = string.Empty;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(Extract Win Certificates)", ex);
            }

            return result;
        }

    }
}
