/*
 * Exercises the XML services on the test NFe: signing by pfx file or by store name, checking
 * signatures, stripping namespace prefixes, schema validation, listing and extracting
 * certificates, and the module version. Each service reports through ref rc and rt fields that the
 * Sign helper and the tests share. Files come from TestFiles.Write, so each test works in its own
 * folders, and tests that need the store or a trusted root call PutCertificateInStore first.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace PrinoRa.Tests
{
    public class XmlJobsTests
    {
        private int rc;
        private string rt;

        private string Sign(string source, string location, string element, string origin, string pwd)
        {
            IXMLSignature signer = new XMLSignature();
            // Both empty arguments are ones none of these tests vary; rc and rt land in the fields
            // so the tests read them after the call.
            return signer.AddXMLSignature(source, location, element, origin, "", pwd, "", ref rc, ref rt);
        }

        [Fact]
        public void SignWithPfxFileThenCheckGoodAndTamperedCopies()
        {
            // The check below accepts test.pfx's signature, and this import is what adds test.pfx
            // as a trusted root.
            TestFiles.PutCertificateInStore();
            string source = TestFiles.Write("nfe.xml", TestFiles.NFe);
            string signed = Sign(source, TestFiles.Pfx, "infNFe", "FILE", TestFiles.PfxPassword);
            Assert.Equal(0, rc);
            // The signed copy is written beside the source with .signed.xml appended, and a
            // further .certExpirDate file holds the signer's expiry.
            Assert.Equal(source + ".signed.xml", signed);
            Assert.StartsWith("08/12/2046", File.ReadAllText(signed + ".certExpirDate"));
            string signedText = File.ReadAllText(signed);
            // These asserts pin the signature to RSA with SHA-1 and a SHA-1 digest.
            Assert.Contains("SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"", signedText);
            Assert.Contains("DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"", signedText);

            IXMLSignatureCheck checker = new XMLSignatureCheck();
            int found = 0;
            // The return value is 1 for a valid signature, and found counts the signatures seen.
            Assert.Equal(1, checker.CheckXMLSignature(signed, "", ref found, ref rc, ref rt));
            Assert.Equal(1, found);

            string tampered = TestFiles.Write("tampered.xml", File.ReadAllText(signed).Replace("<cUF>29</cUF>", "<cUF>35</cUF>"));
            // Editing a signed element makes the check return 0 while rc stays 0, so a failed
            // verification is a result, not an error code.
            Assert.Equal(0, checker.CheckXMLSignature(tampered, "", ref found, ref rc, ref rt));
            Assert.Equal(1, found);
            Assert.Equal(0, rc);

            // A Signature of another namespace is no signature; a prefixed one is.
            string unrelated = TestFiles.Write("unrelated.xml", signedText.Replace("</NFe>", "<Signature xmlns=\"urn:outro\"/></NFe>"));
            Assert.Equal(1, checker.CheckXMLSignature(unrelated, "", ref found, ref rc, ref rt));
            Assert.Equal(1, found);
            // The substring runs from "<Signature " through the end of "</Signature>", adding that
            // tag's 12 characters; e.g. an opening at 100 and a closing tag at 500 give a length
            // of 500 + 12 - 100 = 412.
            string signature = signedText.Substring(signedText.IndexOf("<Signature "), signedText.IndexOf("</Signature>") + 12 - signedText.IndexOf("<Signature "));
            // The regex inserts ds: after every < or </ inside the signature, and the default
            // namespace declaration becomes xmlns:ds=, so the same signature is written with a
            // prefix.
            string prefixed = TestFiles.Write("prefixed.xml", signedText.Replace(signature, Regex.Replace(signature, "<(/?)(\\w)", "<$1ds:$2").Replace("xmlns=", "xmlns:ds=")));
            checker.CheckXMLSignature(prefixed, "", ref found, ref rc, ref rt);
            Assert.Equal(1, found);
            Assert.Equal(0, rc);

            // A valid signature by a certificate that no trusted root issued verifies nothing.
            string forged = Sign(source, TestFiles.UntrustedPfx, "infNFe", "FILE", TestFiles.PfxPassword);
            Assert.Equal(0, rc);
            Assert.Equal(0, checker.CheckXMLSignature(forged, "", ref found, ref rc, ref rt));
            Assert.Equal(1, found);
        }

        [Fact]
        public void SignWithStoreCertificateByName()
        {
            TestFiles.PutCertificateInStore();
            string source = TestFiles.Write("nfe.xml", TestFiles.NFe);
            // A name in double angle brackets with origin STORE and no password selects the
            // imported certificate.
            string signed = Sign(source, "<<" + TestFiles.CertName + ">>", "infNFe", "STORE", "");
            Assert.True(rc == 0, rt);
            int found = 0;
            Assert.Equal(1, new XMLSignatureCheck().CheckXMLSignature(signed, "", ref found, ref rc, ref rt));
        }

        [Fact]
        public void SignatureErrorPaths()
        {
            string source = TestFiles.Write("nfe.xml", TestFiles.NFe);
            // A missing source returns an empty path with rc 3.
            Assert.Equal("", Sign(source + ".missing", TestFiles.Pfx, "infNFe", "FILE", TestFiles.PfxPassword));
            Assert.Equal(3, rc);
            // evento is absent from the document and gives 7; ide is present but, unlike infNFe,
            // has no Id attribute, and gives 8.
            Sign(source, TestFiles.Pfx, "evento", "FILE", TestFiles.PfxPassword);
            Assert.Equal(7, rc);
            Sign(source, TestFiles.Pfx, "ide", "FILE", TestFiles.PfxPassword);
            Assert.Equal(8, rc);
            // A failed signing leaves no .signed.xml behind.
            Assert.False(File.Exists(source + ".signed.xml"));
            int found = 0;
            // Checking a file with no signature gives rc 7.
            new XMLSignatureCheck().CheckXMLSignature(source, "", ref found, ref rc, ref rt);
            Assert.Equal(7, rc);
        }

        [Fact]
        public void CleanUpStripsPrefixesAndRestoresNFeNamespace()
        {
            string source = TestFiles.Write("dirty.xml",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NFe xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">\n" +
                "<nfe:infNFe xmlns:nfe=\"urn:x\" Id=\"NFe1\">\n<nfe:ide>1</nfe:ide>\n</nfe:infNFe>\n</NFe>\n");
            IXMLCleanUp cleaner = new XMLCleanUp();
            // The source root has no default namespace and its nfe prefix points to another URI;
            // after cleanup no nfe: remains and the root is in the NFe namespace.
            string result = cleaner.CleanUpXML(source, "nfe", "", "YES", ref rc, ref rt);
            Assert.Equal(0, rc);
            string text = File.ReadAllText(result);
            Assert.DoesNotContain("nfe:", text);
            XmlDocument doc = new XmlDocument();
            doc.Load(result);
            Assert.Equal("http://www.portalfiscal.inf.br/nfe", doc.DocumentElement.NamespaceURI);
            // The unprefixed ide still holds its text, so only names changed.
            Assert.Equal("1", doc.GetElementsByTagName("ide")[0].InnerText);

            // Every prefixed tag on a line loses its prefix, not just the first.
            source = TestFiles.Write("oneline.xml", "<?xml version=\"1.0\"?><NFe xmlns:nfe=\"urn:x\"><nfe:a><nfe:b>2</nfe:b></nfe:a></NFe>");
            result = cleaner.CleanUpXML(source, "nfe", "", "YES", ref rc, ref rt);
            Assert.Equal(0, rc);
            Assert.DoesNotContain("nfe:", File.ReadAllText(result));
            doc.Load(result);
            // Nested a and b open on one line, and b's text survives without its prefix.
            Assert.Equal("2", doc.GetElementsByTagName("b")[0].InnerText);
        }

        [Fact]
        public void ValidateListsSchemaErrorsWithEscapedMessages()
        {
            string xsd = TestFiles.Write("a.xsd",
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:t\" elementFormDefault=\"qualified\">" +
                "<xs:element name=\"a\" type=\"xs:int\"/></xs:schema>");
            // The undeclared attribute's namespace comes back in the message, with & " ' > < and ª.
            string xml = TestFiles.Write("a.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><a xmlns=\"urn:t\" xmlns:p=\"urn:&amp;&quot;&lt;ª'>\" p:x=\"1\">1</a>");
            IXmlSchemaValidate validator = new XmlSchemaValidate();
            // The schema types a as int in urn:t, so the undeclared p:x attribute is the single
            // error; once the results file is loaded, the message holds the namespace's special
            // characters unescaped.
            string results = validator.ValidateXml(xml, xsd, "urn:t", ref rc, ref rt);
            Assert.True(rc == 0, rt);
            XmlDocument doc = new XmlDocument();
            doc.Load(results);
            Assert.Equal("1", doc.SelectSingleNode("/XmlValidationResults/ErrorCount").InnerText);
            Assert.Contains("urn:&\"<ª'>:x", doc.SelectSingleNode("/XmlValidationResults/Errors/Error").InnerText);

            validator.ValidateXml(xml, xsd + ".missing", "urn:t", ref rc, ref rt);
            // A schema file that does not exist gives 0x10, that is 16.
            Assert.Equal(0x10, rc);
        }

        [Fact]
        public void ListShowsStoredCertificateAndExtractReadsSignedFile()
        {
            TestFiles.PutCertificateInStore();
            IWinCertificates certificates = new WinCertificates();
            // DETAILED and NO select the list's form, and the list is written to a file whose path
            // is returned.
            string list = certificates.ListWinCertificates("DETAILED", "NO", ref rc, ref rt);
            Assert.True(rc == 0, rt);
            Assert.Contains(TestFiles.CertName, File.ReadAllText(list));

            string signed = Sign(TestFiles.Write("nfe.xml", TestFiles.NFe), TestFiles.Pfx, "infNFe", "FILE", TestFiles.PfxPassword);
            string extracted = certificates.ExtractWinCertificate(signed, "", ref rc, ref rt);
            Assert.True(rc == 0, rt);
            XmlDocument doc = new XmlDocument();
            doc.Load(extracted);
            // Certficate is the element name as the extractor writes it.
            Assert.Contains(TestFiles.CertName, doc.SelectSingleNode("//SignedXmlFile/My/Certficate/SubjectName").InnerText);

            // A Signature in another namespace after the real one does not make extraction fail.
            extracted = certificates.ExtractWinCertificate(TestFiles.Write("unrelated.xml", File.ReadAllText(signed).Replace("</NFe>", "<Signature xmlns=\"urn:outro\"/></NFe>")), "", ref rc, ref rt);
            Assert.True(rc == 0, rt);
        }

        [Fact]
        public void ModuleVersionIsReported()
        {
            // The cast calls Version through the IModuleVersion interface.
            Assert.Equal("v.20180822.a", ((IModuleVersion)new ModuleVersion()).Version());
        }
    }
}
