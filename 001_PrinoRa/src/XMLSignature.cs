/*
 * Adds enveloped XML-DSig signatures to elements of an XML file, for COM callers. AddXMLSignature
 * gets the certificate either from a file or from a store location through WinCertificatesStore.
 * Store lookups are filtered by a CNPJ value read from the same XML, unless the location is
 * wrapped as <<...>>. Each element with the requested name must carry an Id attribute, found by
 * GetIDAttribute; it gets an RSA-SHA1 signature that references "#Id" and is inserted as its next
 * sibling. The signed document goes to "<source>.signed.xml" and the certificate's NotAfter to a
 * ".certExpirDate" file beside it; the path is returned, or empty with a ReturnCode explaining
 * why.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace PrinoRa {
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A6320847-86D5-4B0D-8EAF-2644C036CD33")]
    [ProgId("PrinoRa.XMLSignature")]
    public class XMLSignature : IXMLSignature {

        /// <summary>
        /// Used when XMLElemName is blank; GetElementsByTagName matches it by qualified name
        /// without regard to namespace.
        /// </summary>
        private const string DEFAULT_ELEMENT_NAME = "infNFe";

        /// <summary>
        /// A store location wrapped as &lt;&lt;name&gt;&gt; is matched without the CNPJ taken
        /// from the XML file.
        /// </summary>
        private const string CERT_SPECIAL_PREFIX = "<<";
        private const string CERT_SPECIAL_SUFFIX = ">>";

        //
        // Looks into the element attributes for the 'Id' attribute, find it and store it's value
        // We don't know which element is containing the 'ID' attribute, so we enumerate them
        //
        private string GetIDAttribute(XmlAttributeCollection ElemAttribs) {
            // The attribute name is compared trimmed and upper-cased, so id, Id and ID all match
            // and the first one wins. An Id with an empty or blank value returns empty, just like
            // a missing one.
            string result = string.Empty;
            foreach (XmlNode attrib in ElemAttribs) {
                if (attrib.Name.Trim().ToUpper() == "ID") {
                    result = attrib.Value.Trim();
                    break;
                }
            }
            return result;
        }

        //
        // The AddXMLSignature main function
        //
        public string AddXMLSignature(string XMLSourceFile, string CertLocation, string XMLElemName, string CertOrigin, string X509DataFmt, string CertLocationPwd, string PreserveWhiteSpaces, ref int ReturnCode, ref string ReturnText) {

            X509Certificate2 cert = null;
            RSA priKey = null;
            XmlDocument doc = null;
            SignedXml signedXml = null;
            XmlNodeList nodes = null;
            Reference reference = null;
            XmlDsigC14NTransform c14 = null;
            XmlDsigEnvelopedSignatureTransform env = null;
            KeyInfo keyInfo = null;
            XmlElement signature = null;
            XmlTextWriter create = null;
            //Certificate data to embed in the signature
            KeyInfoX509Data keyInfoData = null;
            //Certificate parts exportation options
            X509IncludeOption embed = X509IncludeOption.EndCertOnly;
            //Utility class to access the cert store
            WinCertificatesStore winCertificatesStore = null;
            string processedXMLFile = string.Empty;
            string itemID = string.Empty;
            string savedXMLFile = string.Empty;
            int itemIndex = 0;
            //Variables storing cert details
            string certOwnerCNPJ = string.Empty;
            string certOwnerCNPJHex = string.Empty;
            string certPasswordOrCertLabel = string.Empty;
            // For store locations, text after this one-character separator is split off into
            // certPasswordOrCertLabel, provided the separator is neither first nor at the very
            // end.
            string certLabelSep = ((char)0x1).ToString();
            // Checked only when certLabelSep did not split the location; it follows the same
            // position rules.
            string PFXLocationPwdSep = "x0x";
            string certExpirity = string.Empty;
            bool UsingSpecialCertLocation = false;

            try {

                ReturnCode = 1;
                ReturnText = "Unknown Error";

                if (XMLElemName.Trim() == string.Empty) XMLElemName = DEFAULT_ELEMENT_NAME;

                // Any value other than FILE, in any case, selects the store, so an unknown origin
                // silently means STORE.
                if (CertOrigin.Trim().ToUpper() != "FILE") CertOrigin = "STORE";

                // ER selects ExcludeRoot, WC WholeChain and N None; any other value keeps
                // EndCertOnly, which embeds only the signing certificate.
                if (X509DataFmt.Trim().ToUpper() == "ER")
                    embed = X509IncludeOption.ExcludeRoot;
                else if (X509DataFmt.Trim().ToUpper() == "WC")
                    embed = X509IncludeOption.WholeChain;
                else if (X509DataFmt.Trim().ToUpper() == "N")
                    embed = X509IncludeOption.None;


                //Check if the source XML file exists
                if (XMLSourceFile.Trim() == string.Empty) {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                } else if (!System.IO.File.Exists(XMLSourceFile.Trim())) {
                    ReturnCode = 3;
                    ReturnText = string.Format("Source XML file [{0}] not found, or you don't have sufficient rights on it", XMLSourceFile.Trim());
                } else {

                    //Check the certificate location
                    if (CertLocation.Trim() == string.Empty) {
                        ReturnCode = 4;
                        ReturnText = "Certificate location not specified";
                    } else if (CertOrigin.Trim().ToUpper() == "FILE" && ! System.IO.File.Exists(CertLocation.Trim())) {
                        ReturnCode = 4;
                        ReturnText = string.Format("Certificate file [{0}] not found, or you don't have sufficient rights on it", CertLocation.Trim());
                    } else {

                        //Load the certificate
                        if (CertOrigin.Trim().ToUpper() == "FILE") {

                            // With no password the file is loaded as is; a file without a usable
                            // private key is caught below with code 6.
                            if (CertLocationPwd.Trim() == string.Empty) {
                                cert = new X509Certificate2(new X509Certificate(CertLocation.Trim()));
                            } else {
                                cert = new X509Certificate2(new X509Certificate(CertLocation.Trim(), CertLocationPwd.Trim()));
                            }

                        } else {

                            // Example: "Myx0xabc" gives location "My" and label "abc". "x0xabc"
                            // (index 0) and "Myx0x" (index 2, not below length 5 minus 3) leave
                            // the location unchanged. The label is not trimmed.
                            if (CertLocation.IndexOf(certLabelSep) > 0 && CertLocation.IndexOf(certLabelSep) < CertLocation.Length - certLabelSep.Length) {

                                certPasswordOrCertLabel = CertLocation.Substring(CertLocation.IndexOf(certLabelSep) + certLabelSep.Length);
                                CertLocation = CertLocation.Substring(0, CertLocation.IndexOf(certLabelSep));

                            } else if (CertLocation.IndexOf(PFXLocationPwdSep) > 0 && CertLocation.IndexOf(PFXLocationPwdSep) < CertLocation.Length - PFXLocationPwdSep.Length) {

                                certPasswordOrCertLabel = CertLocation.Substring(CertLocation.IndexOf(PFXLocationPwdSep) + PFXLocationPwdSep.Length);
                                CertLocation = CertLocation.Substring(0, CertLocation.IndexOf(PFXLocationPwdSep));

                            }

                            // Both markers must be present after trimming; "<<My>>" has length 6,
                            // so Substring(2, 2) leaves "My".
                            UsingSpecialCertLocation = CertLocation.Trim().StartsWith(CERT_SPECIAL_PREFIX) && CertLocation.Trim().EndsWith(CERT_SPECIAL_SUFFIX);
                            if (UsingSpecialCertLocation) {
                                CertLocation = CertLocation.Trim().Substring(CERT_SPECIAL_PREFIX.Length, CertLocation.Trim().Length - (CERT_SPECIAL_PREFIX.Length + CERT_SPECIAL_SUFFIX.Length));
                            }

                            // Reads the CNPJ and its hex codes from the XML, using the label
                            // split off above.
                            PrinoRa.CNPJFromXmlFile.Get(XMLSourceFile, certPasswordOrCertLabel, ref certOwnerCNPJ, ref certOwnerCNPJHex);

                            // For a wrapped location an empty filter is passed; a null result
                            // falls through to code 5 below.
                            winCertificatesStore = new WinCertificatesStore();
                            // The CNPJ filter is dropped for <<...>> locations.
                            cert = winCertificatesStore.GetCertificate(CertLocation.Trim(), UsingSpecialCertLocation?string.Empty:certOwnerCNPJHex);

                        }

                        // Code 5 when no certificate was found and code 6 when it lacks a private
                        // key; neither case writes a file.
                        if (cert == null) {
                            ReturnCode = 5;
                            ReturnText = string.Format("Failed to load certificate [{0}/{1}] for CNPJ {2}", CertOrigin.Trim(), CertLocation.Trim(), certOwnerCNPJ);
                        } else if (!cert.HasPrivateKey) {
                            ReturnCode = 6;
                            ReturnText = string.Format("Certificate [{0}/{1}] has no private key", CertOrigin.Trim(), CertLocation.Trim());
                        } else {

                            // The quoted separators keep '/', ':' and ',' literal whatever the
                            // current culture.
                            certExpirity = string.Format("{0:dd'/'MM'/'yyyy' 'HH':'mm':'ss','fff}", cert.NotAfter);

                            // A certificate whose key is not RSA throws here and is reported as
                            // code 2.
                            priKey = ((RSA)cert.PrivateKey);

                            //Prepare the signature info
                            c14 = new XmlDsigC14NTransform();
                            // These transforms and the KeyInfo are built once and shared by every
                            // reference and signature made in the loop below.
                            env = new XmlDsigEnvelopedSignatureTransform();

                            keyInfoData = new KeyInfoX509Data(cert, embed);
                            keyInfo = new KeyInfo();
                            keyInfo.AddClause(keyInfoData);

                            doc = new XmlDocument();
                            doc.PreserveWhitespace = PreserveWhiteSpaces.Trim().ToUpper() != "NO";
                            doc.Load(XMLSourceFile.Trim());

                            // Codes 7 and 8 are both reached only after the certificate has
                            // loaded, so certificate errors are reported first.
                            nodes = doc.GetElementsByTagName(XMLElemName.Trim());
                            if (nodes == null || nodes.Count < 1) {
                                ReturnCode = 7;
                                ReturnText = string.Format("XML element [{0}] not found in XML source file [{1}]", XMLElemName.Trim(), XMLSourceFile.Trim());
                            } else {
                                //Sign the XML

                                itemIndex = 0;
                                foreach (XmlNode node in nodes) {
                                    itemIndex++;


                                    // The Id value becomes the "#Id" reference below, so it must
                                    // match the attribute SignedXml resolves when computing the
                                    // digest.
                                    itemID = GetIDAttribute(node.Attributes);
                                    if (itemID.Trim() == string.Empty) {
                                        ReturnCode = 8;
                                        ReturnText = string.Format("Invalid or not found attribute (id) on XML element {0}[{1}]", XMLElemName.Trim(), itemIndex);
                                        // The loop stops at the first element without an id, and
                                        // no file is written.
                                        break;
                                    }

                                    signedXml = new SignedXml(doc);
                                    signedXml.SigningKey = priKey;
                                    // The signature and digest algorithms are fixed at RSA-SHA1
                                    // and SHA-1, whatever the certificate.
                                    signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                                    reference = new Reference("#" + itemID);
                                    reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
                                    // Transforms apply in the order added: enveloped first, then
                                    // C14N canonicalization of the referenced element.
                                    reference.AddTransform(env);
                                    reference.AddTransform(c14);
                                    signedXml.AddReference(reference);

                                    signedXml.KeyInfo = keyInfo;
                                    signedXml.ComputeSignature();

                                    //Anexa a assinatura no documento
                                    signature = signedXml.GetXml();
                                    // The Signature is imported into doc and placed right after
                                    // the signed element as its sibling, not inside it.
                                    node.ParentNode.InsertAfter(doc.ImportNode(signature, true), node);

                                }


                                // Runs only when every element was signed. A missing Id stops the
                                // loop early, so signatures already added in memory are discarded
                                // and nothing is saved.
                                if (itemIndex == nodes.Count && ReturnCode != 8) {
                                    //Salva o arquivo assinado
                                    processedXMLFile = XMLSourceFile.Trim() + ".signed.xml";

                                    // UTF8Encoding(false) writes no byte order mark; an existing
                                    // signed file at this path is overwritten.
                                    create = new XmlTextWriter(processedXMLFile, new UTF8Encoding(false));
                                    try {
                                        doc.WriteTo(create);
                                    } finally {
                                        create.Close();
                                    }


                                    if (System.IO.File.Exists(processedXMLFile)) {
                                        ReturnCode = 0;
                                        ReturnText = string.Empty;
                                        savedXMLFile = processedXMLFile;

                                        // certExpirity is always set once a certificate is
                                        // accepted, so the expiry file, e.g.
                                        // a.xml.signed.xml.certExpirDate, is written with every
                                        // saved file.
                                        if (! string.IsNullOrEmpty(certExpirity)) {
                                            System.IO.File.WriteAllText(savedXMLFile + ".certExpirDate", certExpirity);
                                        }
                                    } else {
                                        ReturnCode = 9;
                                        ReturnText = string.Format("Target XML file [{0}] write error, or you don't have sufficient rights on it", processedXMLFile);
                                    }

                                }

                            }
                        }

                    }

                }

            } catch (Exception ex) {
                // Any exception, including one after the signed file was written, returns an empty
                // path with code 2.
                savedXMLFile = string.Empty;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(Add Xml Signature)", ex);
            }

            return savedXMLFile;
        }
    }
}
