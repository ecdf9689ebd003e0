// Stand-in for the product tax-data web service (not the real one). A small SOAP 1.1 server on
// 127.0.0.1 answering the operations of 003_WebRef's wsProdutos client (namespace
// http://tempuri.org/) from the product table in produtos.xml beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ProdutosStub
{
    public class ProdutosServer : Stubs.SoapServer
    {
        private const string SOAP11 = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string TEMPURI = "http://tempuri.org/";

        private readonly XmlDocument table = new XmlDocument();

        public ProdutosServer(int port) : base(port, SOAP11, "text/xml; charset=utf-8")
        {
            table.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "produtos.xml"));
        }

        protected override string Respond(string body, HttpListenerRequest request)
        {
            return Operation(body);
        }

        protected override string Fault(string message)
        {
            return "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + message + "</faultstring></soap:Fault>";
        }

        private static string Arg(XmlElement call, string name)
        {
            XmlElement arg = call[name, TEMPURI];
            return arg == null ? string.Empty : arg.InnerText.Trim();
        }

        private string Operation(string body)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.LoadXml(body);
            XmlNamespaceManager nsm = new XmlNamespaceManager(envelope.NameTable);
            nsm.AddNamespace("soap", SOAP11);
            XmlElement call = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm);
            if (call == null || call.NamespaceURI != TEMPURI) throw new Exception("Operation not given");

            bool v3 = call.LocalName == "retornarInformacoesProdutoV3";
            if (!v3 && call.LocalName != "retornarInformacoesProdutoV2") throw new Exception("Operation " + call.LocalName + " is not served");

            int limit = int.MaxValue;
            if (v3 && !int.TryParse(Arg(call, "limite"), out limit)) limit = int.MaxValue;
            List<XmlElement> found = Find(Arg(call, "ean"), Arg(call, "ncm"), Arg(call, "nome"), Arg(call, "uf"), v3 ? limit : 1);

            StringBuilder result = new StringBuilder();
            foreach (XmlElement product in found)
                result.Append(v3 ? "<Produto>" + product.InnerXml + "</Produto>" : product.InnerXml);
            return "<" + call.LocalName + "Response xmlns=\"" + TEMPURI + "\"><" + call.LocalName + "Result>" + result +
                "</" + call.LocalName + "Result></" + call.LocalName + "Response>";
        }

        /// <summary>
        /// Products of the UF asked (any UF when blank) matching the EAN; when none does, the NCM;
        /// when none does, whose name contains the name asked. No match is a fault.
        /// </summary>
        private List<XmlElement> Find(string ean, string ncm, string nome, string uf, int limit)
        {
            if (ean == string.Empty && ncm == string.Empty && nome == string.Empty)
                throw new Exception("Informe o EAN, o NCM ou o nome do produto");

            string[][] criteria = { new[] { "ean", ean }, new[] { "ncm", ncm }, new[] { "nome", nome } };
            foreach (string[] criterion in criteria)
            {
                List<XmlElement> found = new List<XmlElement>();
                if (criterion[1] == string.Empty) continue;
                foreach (XmlElement product in table.DocumentElement.GetElementsByTagName("Produto"))
                {
                    if (found.Count >= limit) break;
                    if (uf != string.Empty && !product["uf"].InnerText.Equals(uf, StringComparison.OrdinalIgnoreCase)) continue;
                    string value = product[criterion[0]].InnerText;
                    if (criterion[0] == "nome" ? value.IndexOf(criterion[1], StringComparison.OrdinalIgnoreCase) >= 0 : value == criterion[1])
                        found.Add(product);
                }
                if (found.Count > 0) return found;
            }
            throw new Exception(string.Format("Nenhum produto encontrado para EAN [{0}], NCM [{1}], nome [{2}] na UF [{3}]", ean, ncm, nome, uf));
        }
    }
}
