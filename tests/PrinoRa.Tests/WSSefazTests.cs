/*
 * Drives IWSSefaz.WSInvocation against a local SEFAZ server that SefazFixture starts once per test
 * class. Each request body and its nfeCabecMsg header are written to files, and the reply file the
 * call returns is loaded. Helpers build request documents and headers; Call sets the rc and rt
 * fields by ref, and Reply asserts success before parsing. The tests cover each service name
 * across versions and state codes, an authorize, receipt, consult, cancel flow whose later answers
 * depend on earlier calls to the same server, and the numbered error codes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using SefazStub;
using Xunit;

namespace PrinoRa.Tests
{
    /// <summary>Starts the SEFAZ stand-in once on a free port of this machine.</summary>
    public class SefazFixture : IDisposable
    {
        public readonly SefazServer Server;

        public SefazFixture()
        {
            Server = new SefazServer(FreePort());
            // Started in the constructor so the server is listening before the first test of the
            // class runs; IClassFixture shares this one instance with every test of the class.
            Server.Start();
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick an unused loopback port. The listener is stopped
            // at once so the number can go to the server or, in the error test, serve as an
            // address where nothing listens.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class WSSefazTests : IClassFixture<SefazFixture>
    {
        private const string NFE = "http://www.portalfiscal.inf.br/nfe";
        private const string Key = "29181012345678000195550010000000011000000010";
        private const string Other = "35181012345678000195550010000000021000000020";
        private readonly string endPoint;
        private int rc;
        private string rt;

        public WSSefazTests(SefazFixture fixture)
        {
            // Requests go to the path ws under the server's base URL.
            endPoint = fixture.Server.Url + "ws";
        }

        private static string Doc(string root, string versao, string content, string ns = NFE)
        {
            // Every request root carries versao and the namespace as attributes and starts with
            // tpAmb 2, e.g. Doc("consReciNFe", "4.00", "<nRec>1</nRec>") gives a consReciNFe root
            // with versao="4.00" holding <tpAmb>2</tpAmb><nRec>1</nRec>.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + root + " versao=\"" + versao + "\" xmlns=\"" + ns + "\"><tpAmb>2</tpAmb>" + content + "</" + root + ">";
        }

        private static string Header(string versao, string cUF)
        {
            // A null cUF or versao leaves that element out; the DPEC calls use this for cUF, and
            // the error test uses it to provoke code 2 for a missing versaoDados.
            return "<nfeCabecMsg>" + (cUF == null ? "" : "<cUF>" + cUF + "</cUF>") + (versao == null ? "" : "<versaoDados>" + versao + "</versaoDados>") + "</nfeCabecMsg>";
        }

        private string Call(string service, string source, string header, string endPointUsed = null, string cert = null, string origin = "FILE")
        {
            // Request and header share one fresh folder, and the reply path returned by
            // WSInvocation is what Reply loads.
            string src = TestFiles.Write("request.xml", source);
            string hdr = Path.Combine(Path.GetDirectoryName(src), "header.xml");
            File.WriteAllText(hdr, header);
            IWSSefaz ws = new WSSefaz();
            // A null cert means the test pfx, read as a FILE with its password. The empty strings
            // fill arguments these tests do not vary, and rc and rt land in instance fields for
            // the caller to inspect.
            return ws.WSInvocation(src, hdr, cert ?? TestFiles.Pfx, origin, TestFiles.PfxPassword, "", "", "", service, endPointUsed ?? endPoint, "", ref rc, ref rt);
        }

        private XmlElement Reply(string service, string versao, string cUF, string source)
        {
            string file = Call(service, source, Header(versao, cUF));
            // The failure message names the service, version and state along with rt, so one bad
            // route inside the loops is easy to spot.
            Assert.True(rc == 0, service + " " + versao + "/" + cUF + ": " + rt);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        private static string CStat(XmlElement root)
        {
            // Takes the first cStat in document order, which in these replies is the top-level
            // status ahead of any nested one; the event loop shows 128 at the top and 135 inside
            // retEvento.
            return root.GetElementsByTagName("cStat")[0].InnerText;
        }

        private static string Event(string versao, string key, string tpEvento)
        {
            // The event Id is ID, then the event type, the key and the sequence 01, e.g. ID110110
            // followed by the 44 digits and 01, matching nSeqEvento 1.
            return Doc("envEvento", versao, "<idLote>1</idLote><evento versao=\"" + versao + "\"><infEvento Id=\"ID" + tpEvento + key + "01\"><chNFe>" + key + "</chNFe><tpEvento>" + tpEvento + "</tpEvento><nSeqEvento>1</nSeqEvento></infEvento></evento>");
        }

        [Fact]
        public void EveryRouteOfTheDispatchAnswers()
        {
            // Version 4.00 is tried under six state codes and 3.10 under three, and each pair must
            // answer all five services with the expected root name and cStat.
            string[] states4 = { "29", "31", "43", "52", "21", "35" };
            foreach (string versao in new[] { "4.00", "3.10" })
            {
                string[] states = versao == "4.00" ? states4 : new[] { "35", "41", "29" };
                foreach (string uf in states)
                {
                    XmlElement root = Reply("NfeStatusServico", versao, uf, Doc("consStatServ", versao, "<cUF>" + uf + "</cUF><xServ>STATUS</xServ>"));
                    Assert.Equal("retConsStatServ", root.LocalName);
                    Assert.Equal("107", CStat(root));
                    // The status reply echoes the requested cUF, which shows that each state code
                    // reaches its own answer.
                    Assert.Equal(uf, root["cUF"].InnerText);

                    // indSinc 1 asks for a synchronous answer, so a 104 comes back directly
                    // instead of a receipt number.
                    root = Reply("NfeAutorizacao", versao, uf, Doc("enviNFe", versao, "<idLote>1</idLote><indSinc>1</indSinc><NFe><infNFe Id=\"NFe" + Other + "\"/></NFe>"));
                    Assert.Equal("retEnviNFe", root.LocalName);
                    Assert.Equal("104", CStat(root));

                    root = Reply("NfeRetAutorizacao", versao, uf, Doc("consReciNFe", versao, "<nRec>999</nRec>"));
                    Assert.Equal("retConsReciNFe", root.LocalName);
                    Assert.Equal("106", CStat(root));

                    // The key is the state code followed by 42 zeros, 44 digits in all, which the
                    // server answers with 217.
                    root = Reply("NfeConsulta", versao, uf, Doc("consSitNFe", versao, "<xServ>CONSULTAR</xServ><chNFe>" + uf + new string('0', 42) + "</chNFe>"));
                    Assert.Equal("retConsSitNFe", root.LocalName);
                    Assert.Equal("217", CStat(root));

                    root = Reply("NfeInutilizacao", versao, uf, Doc("inutNFe", versao, "<infInut><cUF>" + uf + "</cUF><ano>18</ano><CNPJ>12345678000195</CNPJ><mod>55</mod><serie>1</serie><nNFIni>5</nNFIni><nNFFin>9</nNFFin></infInut>"));
                    Assert.Equal("retInutNFe", root.LocalName);
                    Assert.Equal("102", CStat(root));
                    // nNFFin is echoed from the requested range of 5 to 9.
                    Assert.Equal("9", root.GetElementsByTagName("nNFFin")[0].InnerText);
                }
            }

            // Events go under eight state codes, 00 included, all at event version 1.00, and the
            // lot status and the event status are checked separately.
            foreach (string uf in new[] { "29", "31", "43", "52", "21", "41", "00", "35" })
            {
                XmlElement root = Reply("RecepcaoEvento", "4.00", uf, Event("1.00", Other, "110110"));
                Assert.Equal("retEnvEvento", root.LocalName);
                Assert.Equal("128", CStat(root));
                Assert.Equal("135", root.GetElementsByTagName("retEvento")[0]["infEvento"]["cStat"].InnerText);
            }
            Assert.Equal("128", CStat(Reply("RecepcaoEvento", "3.10", "35", Event("1.00", Other, "110110"))));

            Assert.Equal("103", CStat(Reply("NfeRecepcao", "2.00", "35", Doc("enviNFe", "2.00", "<idLote>1</idLote><NFe><infNFe Id=\"NFe" + Key + "\"/></NFe>"))));
            Assert.Equal("106", CStat(Reply("NfeRetRecepcao", "2.00", "35", Doc("consReciNFe", "2.00", "<nRec>1</nRec>"))));

            XmlElement dist = Reply("NFeDistribuicaoDFe", "1.01", "35", Doc("distDFeInt", "1.01", "<cUFAutor>35</cUFAutor><CNPJ>12345678000195</CNPJ><distNSU><ultNSU>000000000000042</ultNSU></distNSU>"));
            Assert.Equal("retDistDFeInt", dist.LocalName);
            Assert.Equal("137", CStat(dist));
            Assert.Equal("000000000000042", dist["ultNSU"].InnerText);
            // The CTe variant sends its request in the cte namespace, and the reply must come back
            // in that namespace rather than the nfe one.
            dist = Reply("CTeDistribuicaoDFe", "1.00", "35", Doc("distDFeInt", "1.00", "<cUFAutor>35</cUFAutor><CNPJ>12345678000195</CNPJ><distNSU><ultNSU>7</ultNSU></distNSU>", "http://www.portalfiscal.inf.br/cte"));
            Assert.Equal("http://www.portalfiscal.inf.br/cte", dist.NamespaceURI);
            Assert.Equal("137", CStat(dist));

            // DPEC headers carry versaoDados only, with no cUF.
            XmlElement dpec = Reply("DPecRecepcao", "1.01", null, Doc("envDPEC", "1.01", "<infDPEC><resNFe><chNFe>" + Key + "</chNFe></resNFe></infDPEC>"));
            Assert.Equal("retDPEC", dpec.LocalName);
            Assert.Equal("124", CStat(dpec));
            dpec = Reply("DPecConsulta", "1.01", null, Doc("consDPEC", "1.01", "<verAplic>1</verAplic><chNFe>" + Key + "</chNFe>"));
            Assert.Equal("retConsDPEC", dpec.LocalName);
            Assert.Equal("124", CStat(dpec));
        }

        [Fact]
        public void AuthorizeFetchReceiptConsultCancelConsultAgain()
        {
            string nfe = TestFiles.Write("nfe.xml", TestFiles.NFe);
            int signRc = 1;
            // The key and DigestValue are read from the signed document, so the protocol that
            // comes back can be matched against what was actually sent.
            string signed = new XMLSignature().AddXMLSignature(nfe, TestFiles.Pfx, "infNFe", "FILE", "", TestFiles.PfxPassword, "", ref signRc, ref rt);
            XmlDocument signedDoc = new XmlDocument();
            signedDoc.Load(signed);
            string key = signedDoc.GetElementsByTagName("infNFe")[0].Attributes["Id"].Value.Substring(3);
            string digest = signedDoc.GetElementsByTagName("DigestValue")[0].InnerText;

            // indSinc 0 asks for asynchronous processing, so the answer is 103 with a receipt
            // number rather than a protocol.
            XmlElement sent = Reply("NfeAutorizacao", "4.00", "29", Doc("enviNFe", "4.00", "<idLote>7</idLote><indSinc>0</indSinc>" + signedDoc.DocumentElement.OuterXml));
            Assert.Equal("103", CStat(sent));
            string nRec = sent.GetElementsByTagName("nRec")[0].InnerText;

            XmlElement lot = Reply("NfeRetAutorizacao", "4.00", "29", Doc("consReciNFe", "4.00", "<nRec>" + nRec + "</nRec>"));
            Assert.Equal("104", CStat(lot));
            // infProt must echo both the key and the digest of the signed NFe, which ties the
            // protocol to that exact document.
            XmlElement prot = (XmlElement)lot.GetElementsByTagName("infProt")[0];
            Assert.Equal(key, prot["chNFe"].InnerText);
            Assert.Equal(digest, prot["digVal"].InnerText);
            Assert.Equal("100", prot["cStat"].InnerText);

            string consult = Doc("consSitNFe", "4.00", "<xServ>CONSULTAR</xServ><chNFe>" + key + "</chNFe>");
            // The same consultation is sent before and after cancellation event 110111, and the
            // answer changes from 100 to 101, so the server keeps state across calls.
            Assert.Equal("100", CStat(Reply("NfeConsulta", "4.00", "29", consult)));
            Assert.Equal("135", Reply("RecepcaoEvento", "4.00", "29", Event("1.00", key, "110111")).GetElementsByTagName("retEvento")[0]["infEvento"]["cStat"].InnerText);
            Assert.Equal("101", CStat(Reply("NfeConsulta", "4.00", "29", consult)));
        }

        [Fact]
        public void InvocationErrorPaths()
        {
            string status = Doc("consStatServ", "4.00", "<cUF>35</cUF><xServ>STATUS</xServ>");
            IWSSefaz ws = new WSSefaz();
            // Blank source, header, service and endpoint give codes 3, 10, 11 and 12 in turn, and
            // a named source that does not exist gives 3; the first call also shows the empty
            // return on failure.
            Assert.Equal("", ws.WSInvocation("", "h.xml", "c", "FILE", "", "", "", "", "NfeStatusServico", endPoint, "", ref rc, ref rt));
            Assert.Equal(3, rc);
            ws.WSInvocation("s.xml", "", "c", "FILE", "", "", "", "", "NfeStatusServico", endPoint, "", ref rc, ref rt);
            Assert.Equal(10, rc);
            ws.WSInvocation("s.xml", "h.xml", "c", "FILE", "", "", "", "", "", endPoint, "", ref rc, ref rt);
            Assert.Equal(11, rc);
            ws.WSInvocation("s.xml", "h.xml", "c", "FILE", "", "", "", "", "NfeStatusServico", "", "", ref rc, ref rt);
            Assert.Equal(12, rc);
            ws.WSInvocation("missing.xml", "h.xml", "c", "FILE", "", "", "", "", "NfeStatusServico", endPoint, "", ref rc, ref rt);
            Assert.Equal(3, rc);

            // The remaining errors go through Call with a valid request: a missing pfx gives 4, a
            // header without versaoDados gives 2 with rt naming the element, an unknown service
            // gives 13, and NfeCancelamento is refused with 14.
            Call("NfeStatusServico", status, Header("4.00", "35"), null, "missing.pfx");
            Assert.Equal(4, rc);
            Call("NfeStatusServico", status, Header(null, "35"));
            Assert.Equal(2, rc);
            Assert.Contains("versaoDados", rt);
            Call("NfeFoo", status, Header("4.00", "35"));
            Assert.Equal(13, rc);
            Call("NfeCancelamento", status, Header("4.00", "35"));
            Assert.Equal(14, rc);
            Assert.Contains("not a valid SEFAZ service anymore", rt);

            // A freshly probed port has no listener, so the connection fails: the result is empty,
            // rc is 14 and rt starts with WebFail.
            Assert.Equal("", Call("NfeStatusServico", status, Header("4.00", "35"), "http://127.0.0.1:" + SefazFixture.FreePort() + "/ws"));
            Assert.Equal(14, rc);
            Assert.StartsWith("WebFail", rt);

            string reply = Call("NfeStatusServico", status, Header("4.00", "35"));
            Assert.Equal(0, rc);
            // The store import must happen before a STORE call can find the certificate by the
            // name written in double angle brackets.
            TestFiles.PutCertificateInStore();
            Call("NfeStatusServico", status, Header("4.00", "35"), null, "<<" + TestFiles.CertName + ">>", "STORE");
            Assert.True(rc == 0, rt);
            // The expiry file checked here belongs to the earlier FILE-origin reply and sits
            // beside it with the .certExpirDate suffix.
            Assert.StartsWith("08/12/2046", File.ReadAllText(reply + ".certExpirDate"));
        }
    }
}
