// Stand-in for the SEFAZ web services (not the real servers). A small SOAP 1.2 server on 127.0.0.1
// that serves every client PrinoRa's WSSefaz calls: it takes the request document out of the data
// element (nfeDadosMsg, sceDadosMsg, cteDadosMsg; bare or wrapped) and answers inside the element
// that client expects. Answers are computed from the request and from what it accepted before.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace SefazStub
{
    public class SefazServer : Stubs.SoapServer
    {
        private const string SOAP12 = "http://www.w3.org/2003/05/soap-envelope";
        private const string NFE = "http://www.portalfiscal.inf.br/nfe";

        private readonly object state = new object();
        private long lastNumber = 0;
        // Receipt number -> the protNFe elements of that lot.
        private readonly Dictionary<string, List<string>> lots = new Dictionary<string, List<string>>();
        // Access key -> its protNFe; keys with a registered cancel event; keys with a DPEC.
        private readonly Dictionary<string, string> authorized = new Dictionary<string, string>();
        private readonly HashSet<string> cancelled = new HashSet<string>();
        private readonly HashSet<string> dpec = new HashSet<string>();

        public SefazServer(int port) : base(port, SOAP12, "application/soap+xml; charset=utf-8")
        {
        }

        protected override string Respond(string body, HttpListenerRequest request)
        {
            return Dispatch(body, request.ContentType ?? string.Empty);
        }

        protected override string Fault(string message)
        {
            return "<soap:Fault><soap:Code><soap:Value>soap:Receiver</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pt-BR\">" +
                message + "</soap:Text></soap:Reason></soap:Fault>";
        }

        /// <summary>
        /// The SOAP 1.2 action (a Content-Type parameter) names the service namespace and the
        /// method; the answer goes in nfeResultMsg (NF-e 4.00), in method + "Result" (older bare
        /// services), or in method + "Response"/method + "Result" (wrapped distribution services).
        /// </summary>
        private string Dispatch(string body, string contentType)
        {
            int at = contentType.IndexOf("action=\"");
            if (at < 0) throw new Exception("SOAP action not given");
            string action = contentType.Substring(at + 8, contentType.IndexOf('"', at + 8) - at - 8);
            string ns = action.Substring(0, action.LastIndexOf('/'));
            string method = action.Substring(action.LastIndexOf('/') + 1);

            XmlDocument envelope = new XmlDocument();
            envelope.LoadXml(body);
            XmlNamespaceManager nsm = new XmlNamespaceManager(envelope.NameTable);
            nsm.AddNamespace("soap", SOAP12);
            XmlElement data = FirstElement(envelope.SelectSingleNode("/soap:Envelope/soap:Body", nsm));
            if (data == null) throw new Exception("SOAP body is empty");

            bool wrapped = data.LocalName == method;
            if (wrapped) data = FirstElement(data);
            if (data == null || data.NamespaceURI != ns || !data.LocalName.EndsWith("DadosMsg"))
                throw new Exception("No data element of " + ns + " for " + method);
            XmlElement request = FirstElement(data);
            if (request == null) throw new Exception("No request document in " + data.LocalName);

            string answer = Process(request);
            if (wrapped)
                return "<" + method + "Response xmlns=\"" + ns + "\"><" + method + "Result>" + answer + "</" + method + "Result></" + method + "Response>";
            string result = ns.EndsWith("4") ? "nfeResultMsg" : method + "Result";
            return "<" + result + " xmlns=\"" + ns + "\">" + answer + "</" + result + ">";
        }

        private static XmlElement FirstElement(XmlNode parent)
        {
            if (parent == null) return null;
            foreach (XmlNode child in parent.ChildNodes)
                if (child is XmlElement) return (XmlElement)child;
            return null;
        }

        private static string Text(XmlElement root, string name)
        {
            XmlNodeList nodes = root.GetElementsByTagName(name);
            return nodes.Count > 0 ? nodes[0].InnerText : string.Empty;
        }

        private string NewNumber(string prefix)
        {
            lastNumber++;
            return prefix + lastNumber.ToString("D13");
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        private static string El(string name, string value)
        {
            return "<" + name + ">" + System.Security.SecurityElement.Escape(value) + "</" + name + ">";
        }

        private static string Status(string tpAmb, string cStat, string xMotivo)
        {
            return El("tpAmb", tpAmb) + El("verAplic", "SEFAZ-STUB") + El("cStat", cStat) + El("xMotivo", xMotivo);
        }

        private string Process(XmlElement request)
        {
            string versao = request.GetAttribute("versao");
            string tpAmb = Text(request, "tpAmb");
            string open = " versao=\"" + versao + "\" xmlns=\"" + NFE + "\">";
            lock (state)
            {
                switch (request.LocalName)
                {
                    case "consStatServ":
                        return "<retConsStatServ" + open + Status(tpAmb, "107", "Servico em Operacao") + El("cUF", Text(request, "cUF")) +
                            El("dhRecbto", Now()) + "</retConsStatServ>";

                    case "enviNFe":
                        {
                            List<string> prots = new List<string>();
                            // The real service validates schema, signature and business rules and
                            // can reject a note; this stub authorizes every NF-e in the lot with
                            // cStat 100 without checking any of them.
                            foreach (XmlElement nfe in request.GetElementsByTagName("NFe"))
                            {
                                XmlElement inf = (XmlElement)nfe.GetElementsByTagName("infNFe")[0];
                                string key = inf.GetAttribute("Id").Replace("NFe", string.Empty);
                                string prot = "<protNFe versao=\"" + versao + "\"><infProt>" + El("tpAmb", tpAmb) + El("verAplic", "SEFAZ-STUB") +
                                    El("chNFe", key) + El("dhRecbto", Now()) + El("nProt", NewNumber("1")) + El("digVal", Text(nfe, "DigestValue")) +
                                    El("cStat", "100") + El("xMotivo", "Autorizado o uso da NF-e") + "</infProt></protNFe>";
                                authorized[key] = prot;
                                prots.Add(prot);
                            }
                            string head = "<retEnviNFe" + open;
                            if (Text(request, "indSinc") == "1")
                                return head + Status(tpAmb, "104", "Lote processado") + El("dhRecbto", Now()) + string.Concat(prots.ToArray()) + "</retEnviNFe>";
                            // A real asynchronous lot can still be in processing when it is
                            // queried (cStat 105); here the lot is final at once, so consReciNFe
                            // gives 104 on the first query.
                            string nRec = NewNumber("2");
                            lots[nRec] = prots;
                            return head + Status(tpAmb, "103", "Lote recebido com sucesso") + El("dhRecbto", Now()) +
                                "<infRec>" + El("nRec", nRec) + El("tMed", "1") + "</infRec></retEnviNFe>";
                        }

                    case "consReciNFe":
                        {
                            string nRec = Text(request, "nRec");
                            if (!lots.ContainsKey(nRec))
                                return "<retConsReciNFe" + open + Status(tpAmb, "106", "Lote nao localizado") + El("nRec", nRec) + "</retConsReciNFe>";
                            return "<retConsReciNFe" + open + Status(tpAmb, "104", "Lote processado") + El("nRec", nRec) +
                                string.Concat(lots[nRec].ToArray()) + "</retConsReciNFe>";
                        }

                    case "consSitNFe":
                        {
                            string key = Text(request, "chNFe");
                            string head = "<retConsSitNFe" + open;
                            if (cancelled.Contains(key))
                                return head + Status(tpAmb, "101", "Cancelamento de NF-e homologado") + El("chNFe", key) + "</retConsSitNFe>";
                            if (authorized.ContainsKey(key))
                                return head + Status(tpAmb, "100", "Autorizado o uso da NF-e") + El("chNFe", key) + authorized[key] + "</retConsSitNFe>";
                            return head + Status(tpAmb, "217", "Rejeicao: NF-e nao consta na base de dados da SEFAZ") + El("chNFe", key) + "</retConsSitNFe>";
                        }

                    // The real service can refuse the range; this stub homologates every
                    // inutilização request and echoes its fields back unchecked.
                    case "inutNFe":
                        {
                            StringBuilder echo = new StringBuilder();
                            foreach (string name in new string[] { "cUF", "ano", "CNPJ", "mod", "serie", "nNFIni", "nNFFin" })
                                echo.Append(El(name, Text(request, name)));
                            return "<retInutNFe" + open + "<infInut>" + Status(tpAmb, "102", "Inutilizacao de numero homologado") + echo +
                                El("dhRecbto", Now()) + El("nProt", NewNumber("3")) + "</infInut></retInutNFe>";
                        }

                    case "envEvento":
                        {
                            StringBuilder events = new StringBuilder();
                            foreach (XmlElement evento in request.GetElementsByTagName("infEvento"))
                            {
                                string key = Text(evento, "chNFe");
                                // The real service checks each event against its NF-e and can
                                // reject it; here every event is registered with 135, even for a
                                // key this stub never authorized.
                                if (Text(evento, "tpEvento") == "110111") cancelled.Add(key);
                                events.Append("<retEvento versao=\"" + versao + "\"><infEvento>" + Status(tpAmb, "135", "Evento registrado e vinculado a NF-e") +
                                    El("chNFe", key) + El("tpEvento", Text(evento, "tpEvento")) + El("nSeqEvento", Text(evento, "nSeqEvento")) +
                                    El("dhRegEvento", Now()) + El("nProt", NewNumber("4")) + "</infEvento></retEvento>");
                            }
                            return "<retEnvEvento" + open + El("idLote", Text(request, "idLote")) + Status(tpAmb, "128", "Lote de Evento Processado") +
                                events + "</retEnvEvento>";
                        }

                    case "distDFeInt":
                        {
                            // The real distribution service returns documents for the party that
                            // asks; this stub always answers 137 with no documents and echoes the
                            // given NSU as both ultNSU and maxNSU.
                            string nsu = Text(request, "ultNSU");
                            if (nsu == string.Empty) nsu = Text(request, "NSU");
                            return "<retDistDFeInt versao=\"" + versao + "\" xmlns=\"" + request.NamespaceURI + "\">" +
                                Status(tpAmb, "137", "Nenhum documento localizado") + El("dhResp", Now()) + El("ultNSU", nsu) + El("maxNSU", nsu) + "</retDistDFeInt>";
                        }

                    case "envDPEC":
                        {
                            string key = Text(request, "chNFe");
                            dpec.Add(key);
                            return "<retDPEC" + open + "<infDPECReg>" + Status(tpAmb, "124", "DPEC recebido") + El("chNFe", key) +
                                El("dhRegDPEC", Now()) + El("nRegDPEC", NewNumber("5")) + "</infDPECReg></retDPEC>";
                        }

                    case "consDPEC":
                        {
                            string key = Text(request, "chNFe");
                            if (dpec.Contains(key))
                                return "<retConsDPEC" + open + Status(tpAmb, "124", "DPEC recebido") + El("chNFe", key) + "</retConsDPEC>";
                            return "<retConsDPEC" + open + Status(tpAmb, "217", "Rejeicao: NF-e nao consta na base de dados da SEFAZ") + El("chNFe", key) + "</retConsDPEC>";
                        }
                }
            }
            throw new Exception("Request " + request.LocalName + " is not served");
        }
    }
}
