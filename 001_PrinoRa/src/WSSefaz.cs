/*
 * Sends one SEFAZ web-service request read from disk and writes the reply back to disk, for
 * callers that reach the class through COM. WSInvocation checks its string arguments, loads a
 * client certificate from a PFX file or the Windows store, and reads versaoDados and cUF from a
 * header XML. It then picks one generated SOAP proxy by service name, version and UF code, and
 * posts the source document's root element. The reply is saved as "<source>.response.xml", and
 * status travels back through ReturnCode, ReturnText and the returned path. The constructor sets
 * process-wide ServicePointManager state, and DisposeWS releases whichever proxy was built.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;

namespace PrinoRa
{
    /// <summary>
    /// COM registration: the fixed Guid and ProgId let COM clients create the class by name.
    /// ClassInterfaceType.None means no automatic class interface is generated, so COM callers see
    /// only the members exposed through IWSSefaz.
    /// </summary>
    [Guid("3CB20AD9-8A32-4E70-925C-03EE53227B47")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("PrinoRa.WSSefaz")]
    public class WSSefaz : IWSSefaz
    {
        /// <summary>
        /// Tag name searched with GetElementsByTagName in the header XML, not in the source XML.
        /// Only the first match's InnerText is used, and a header without it makes WSInvocation
        /// throw, which ends as ReturnCode 2. The version text decides between the 3.10 and 4.00
        /// proxy families further down.
        /// </summary>
        private const string HEADER_VDADOS_CONST = "versaoDados";
        /// <summary>
        /// UF tag read from the header XML. Its untrimmed InnerText is compared as an exact string
        /// ("29", "31", "43", "52", "21", "41", "00") to choose a state-specific proxy. It is
        /// mandatory except for service names starting with "dpec", where a missing tag leaves the
        /// UF empty.
        /// </summary>
        private const string HEADER_UF_CONST = "cUF";
        /// <summary>
        /// Format that puts an XML declaration in front of the response node's OuterXml. The
        /// combined string is parsed again before saving, so the declaration's utf-8 matches the
        /// BOM-less UTF-8 writer used for the output file.
        /// </summary>
        private const string WS_RESPONSE_FULL_XML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>{0}";
        /// <summary>
        /// Text placed in the name part of a fault code when a service is refused. For a caller
        /// passing "NfeCancelamento" it becomes "(NfeCancelamento) is not a valid SEFAZ service
        /// anymore", and that text reaches ReturnText through the SoapException handler.
        /// </summary>
        private const string SERVICES_REVOKED = "({0}) is not a valid SEFAZ service anymore";
        /// <summary>
        /// A store location wrapped as "&lt;&lt;name&gt;&gt;" is stripped of these markers, and the
        /// certificate is then looked up without the CNPJ filter.
        /// </summary>
        private const string CERT_SPECIAL_PREFIX = "<<";
        /// <summary>
        /// Both markers must be present on the trimmed store location for the alias form to apply.
        /// For example, "&lt;&lt;MyCert&gt;&gt;" has length 10, so Substring(2, 10 - 4) yields
        /// "MyCert". A location carrying only one of the markers is passed to the store unchanged
        /// and keeps the CNPJ filter.
        /// </summary>
        private const string CERT_SPECIAL_SUFFIX = ">>";

        #region Ws Disposal

        /// <summary>
        /// Each DisposeWS overload does the same three things: it skips a null proxy, calls
        /// Dispose, and clears the caller's variable through ref, so a second call on the same
        /// variable does nothing. Any exception from Dispose is swallowed, so cleanup of one proxy
        /// never stops the cleanup of the next one in WSInvocation's disposal list.
        /// </summary>
        private void DisposeWS(ref CadConsultaCadastro wsObj)
        {
            try
            {
                // Setting the ref argument to null after Dispose is what makes the long disposal
                // list in WSInvocation idempotent and cheap for the many proxies that were never
                // created.
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// This overload and the other overloads for the unqualified proxy types
        /// (CadConsultaCadastro through NfeInutilizacao) are called only from the
        /// legacyWSCallDenied group of the disposal region.
        /// </summary>
        private void DisposeWS(ref NfeStatusServico wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref NfeRetRecepcao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref NfeRecepcao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref NfeCancelamento wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref NfeConsulta wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref NfeInutilizacao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// From here on the overloads take the namespaced proxy types, version 2 first. They are
        /// called from the newWSCallDenied group of the disposal region, one call per local
        /// declared in WSInvocation.
        /// </summary>
        private void DisposeWS(ref WSNfeRecepcao2.NfeRecepcao2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeRetRecepcao2.NfeRetRecepcao2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeConsulta2.NfeConsulta2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeInutilizacao2.NfeInutilizacao2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeStatusServico2.NfeStatusServico2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeCancelamento2.NfeCancelamento2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// The two DPec overloads match the SCEConsultaRFB and SCERecepcaoRFB proxies. WSInvocation
        /// creates these only for the "DPecConsulta" and "DPecRecepcao" service names.
        /// </summary>
        private void DisposeWS(ref WSDPecConsulta.SCEConsultaRFB wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSDPecRecepcao.SCERecepcaoRFB wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSRecepcaoEvento.RecepcaoEvento wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the 3.10 authorization proxies, built when versaoDados is exactly "3.10"
        /// and the UF is not 41.
        /// </summary>
        private void DisposeWS(ref WSNFeAutorizacao.NfeAutorizacao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRetAutorizacao.NfeRetAutorizacao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the proxies whose type names end in PR41. WSInvocation builds these only
        /// on 3.10 paths with UF code "41".
        /// </summary>
        private void DisposeWS(ref WSNFeAutorizacao3PR41.NfeAutorizacao3 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeConsulta3PR41.NfeConsulta3 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeInutilizacao3PR41.NfeInutilizacao3 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRecepcaoEvento3PR41.RecepcaoEvento wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRetAutorizacao3PR41.NfeRetAutorizacao3 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeStatusServico3PR41.NfeStatusServico3 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the BA29 proxies, built on 3.10 paths with UF code "29" for consulta and
        /// inutilização.
        /// </summary>
        private void DisposeWS(ref WSNfeConsultaBA29.NfeConsulta wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeConsulta2BA29.NfeConsulta2 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeInutilizacaoBA29.NfeInutilizacao wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the generic 4.00 proxies, used when the UF code matches none of the
        /// state-specific branches.
        /// </summary>
        private void DisposeWS(ref WSNfeAutorizacao4.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeConsulta4.NFeConsultaProtocolo4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeInutilizacao4.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeRetAutorizacao4.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNfeStatusServico4.NFeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// The generic 4.00 event-reception proxy. For RecepcaoEvento it is selected only by UF
        /// code "00", not as the fallback.
        /// </summary>
        private void DisposeWS(ref Web_References.WSNFeRecepcaoEvento4.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the RS43 proxies, selected by UF code "43" on 4.00 paths.
        /// </summary>
        private void DisposeWS(ref WSNFeAutorizacao4RS43.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeConsulta4RS43.NFeConsultaProtocolo4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeInutilizacao4RS43.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRetAutorizacao4RS43.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeStatusServico4RS43.NfeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRecepcaoEvento4RS43.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the BA 4.00 proxies, selected by UF code "29" whenever the version is not
        /// "3.10" (for events: exactly "4.00").
        /// </summary>
        private void DisposeWS(ref Web_References.WSNFeAutorizacao4BA.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeConsultaProtocolo4BA.NFeConsultaProtocolo4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeInutilizacao4BA.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeRetAutorizacao4BA.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeStatusServico4BA.NFeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeRecepcaoEvento4BA.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the GO 4.00 proxies, selected by UF code "52".
        /// </summary>
        private void DisposeWS(ref Web_References.WSNFeAutorizacao4GO.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeConsultaProtocolo4GO.NFeConsultaProtocolo4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeInutilizacao4GO.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeRetAutorizacao4GO.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeStatusServico4GO.NFeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.WSNFeRecepcaoEvento4GO.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the distribution proxies (NFe and CTe). WSInvocation builds them
        /// regardless of version or UF code.
        /// </summary>
        private void DisposeWS(ref NFeDistribuicaoDFe.NFeDistribuicaoDFe wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref Web_References.CTeDistribuicaoDFe.CTeDistribuicaoDFe wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the MG31 proxies, selected by UF code "31". Several of their operation
        /// names differ from the other 4.00 proxies.
        /// </summary>
        private void DisposeWS(ref WSNFeAutorizacao4MG31.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeConsulta4MG31.NFeConsulta4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeInutilizacao4MG31.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRetAutorizacao4MG31.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeStatusServico4MG31.NFeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRecepcaoEvento4MG31.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// The PR 4.00 event proxy, used only by RecepcaoEvento with UF code "41" and version
        /// "4.00".
        /// </summary>
        private void DisposeWS(ref Web_References.WSNFeRecepcaoEvento4PR.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// Overloads for the SVAN 4.00 proxies, selected by UF code "21".
        /// </summary>
        private void DisposeWS(ref WSNFeAutorizacao4SVAN.NFeAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRetAutorizacao4SVAN.NFeRetAutorizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeInutilizacao4SVAN.NFeInutilizacao4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeConsultaProtocolo4SVAN.NFeConsultaProtocolo4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeRecepcaoEvento4SVAN.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        private void DisposeWS(ref WSNFeStatusServico4SVAN.NFeStatusServico4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }

        /// <summary>
        /// The SVRS event proxy is the fallback for RecepcaoEvento 4.00 when the UF code matches
        /// none of the listed codes.
        /// </summary>
        private void DisposeWS(ref Web_References.WSNFeRecepcaoEvento4SVRS.NFeRecepcaoEvento4 wsObj)
        {
            try
            {
                if (wsObj != null) { wsObj.Dispose(); wsObj = null; }
            }
            catch { }
        }
        #endregion Ws Disposal

        #region Helpers

        /// <summary>
        /// Builds, but does not throw, a SoapException so that refusals and null replies follow the
        /// same SoapException handler as real server faults. Callers throw the result. With
        /// notRealSOAPExcept true it marks a refused call, and with false it marks a call that
        /// returned null and records the UF code in the actor.
        /// </summary>
        private SoapException GenerateSOAPException(string className, string UFCode, bool notRealSOAPExcept)
        {
            SoapException sEx = null;
            // Bypass form: used when WSInvocation refuses a service before contacting any server.
            // The UF argument is ignored here, and the actor is the literal "{System}".
            if (notRealSOAPExcept)
            {
                // The class or message text becomes the name and "InvokeBypassed" the namespace.
                // XmlQualifiedName.ToString prints "namespace:name", so the handler shows
                // "InvokeBypassed:<className>".
                System.Xml.XmlQualifiedName faultCodeLocation = new System.Xml.XmlQualifiedName(className, "InvokeBypassed");
                System.Xml.XmlQualifiedName faultSubCodeLocation = new System.Xml.XmlQualifiedName("INVALID", "ServiceRequest");
                SoapFaultSubCode fsubcode = new SoapFaultSubCode(faultSubCodeLocation);
                // In the SoapException handler this yields the reason path
                // "{System}/InvokeBypassed:<className>/ServiceRequest:INVALID", followed by the
                // fixed message text.
                sEx = new SoapException("method call/invoke is not allowed", faultCodeLocation, "{System}", "Admin", "pt-BR", null, fsubcode, null);
            }
            else
            {
                // Null-response form: the className passed in is the proxy's ToString(), so the
                // fault names the proxy that answered with nothing.
                System.Xml.XmlQualifiedName faultCodeLocation = new System.Xml.XmlQualifiedName(className, "InvokeFailed");
                System.Xml.XmlQualifiedName faultSubCodeLocation = new System.Xml.XmlQualifiedName("NULL", "Response");
                SoapFaultSubCode fsubcode = new SoapFaultSubCode(faultSubCodeLocation);
                // The actor carries the UF code. For example, UF "35" and a proxy named X give the
                // reason path "UF_35/InvokeFailed:X/Response:NULL" in ReturnText.
                sEx = new SoapException("method call/invoke has returned NULL", faultCodeLocation, "UF_" + UFCode, "Admin", "pt-BR", null, fsubcode, null);
            }
            // Exactly one branch assigns sEx, so the returned exception is never null.
            return sEx;
        }

        /// <summary>
        /// TLS server-certificate check installed process-wide by the constructor. It accepts a
        /// server only when SslPolicyErrors reports nothing: a name mismatch, an unavailable
        /// certificate or a chain problem each make the handshake fail, and that failure surfaces
        /// as a WebException.
        /// </summary>
        protected bool OnCertificateValidation(
           object sender,
           X509Certificate certificate,
           X509Chain chain,
           SslPolicyErrors sslPolicyErrors)
        {
            // Any flag in sslPolicyErrors returns false, which makes the HTTPS request fail.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Each construction rewrites static ServicePointManager settings, so these affect every
        /// HTTP request in the AppDomain, not only this instance's. A callback from the latest
        /// instance replaces any earlier one.
        /// </summary>
        public WSSefaz()
        {
            // The callback is a delegate bound to this instance's OnCertificateValidation, so the
            // last-constructed WSSefaz decides server-certificate acceptance for the whole
            // process.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
               new RemoteCertificateValidationCallback(OnCertificateValidation);

            // Turning off Expect100Continue makes POSTs send the SOAP body at once instead of
            // first waiting for a 100-Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
        }
        #endregion Helpers

        #region WSInvocation

        /// <summary>
        /// Runs one SOAP call end to end. On success it returns the response file path with
        /// ReturnCode 0 and an empty ReturnText; otherwise it returns an empty string. Codes: 2
        /// unexpected exception, 3 source XML, 4 certificate location, 5 certificate not loaded, 6
        /// no private key, 9 response not written, 10 header XML, 11 service name, 12 endpoint, 13
        /// unknown service, 14 network or SOAP failure. A null string argument makes a Trim call
        /// throw inside the try, which ends as code 2.
        /// </summary>
        public string WSInvocation(string XMLSourceFile, string XMLHeaderFile, string CertLocation, string CertOrigin, string CertLocationPwd,
                                    string ProxyServer, string ProxyUser, string ProxyPwd,
                                    string ServiceName, string ServiceEndPoint, string PreserveWhiteSpaces,
                                    ref int ReturnCode, ref string ReturnText)
        {
            // Set once, from the PFX file or from the store lookup. It is then attached to
            // whichever single proxy is created.
            X509Certificate2 clientCertificate = null;
            // strRetorno receives the output path. strXMLHeader receives the declaration-prefixed
            // response text, not header input.
            string strRetorno = string.Empty; string strXMLHeader = string.Empty;
            XmlDocument tempXMLDoc = null; XmlTextWriter tXtr = null;
            // Created only on the STORE path, to look up the certificate by location and optional
            // CNPJ hex filter.
            WinCertificatesStore wCstore = null;
            NfeCancelamento nfeCancelamento = null; NfeConsulta nfeConsulta = null; NfeInutilizacao nfeInutilizacao = null;
            NfeRecepcao nfeRecepcao = null; NfeRetRecepcao nfeRetRecepcao = null; NfeStatusServico nfeStatusServico = null;
            CadConsultaCadastro cad = null;
            // Distribution proxies are declared here, beside the legacy ones, and are disposed in
            // the newWSCallDenied group.
            NFeDistribuicaoDFe.NFeDistribuicaoDFe nfeDistDFe = null;
            Web_References.CTeDistribuicaoDFe.CTeDistribuicaoDFe cteDistDFe = null;
            // XMLOutput is the method's return value. It stays empty on every failure path and is
            // cleared again in each catch.
            NetworkCredential myCred = null; WebProxy proxy = null; string XMLOutput = string.Empty;
            string strServiceHostWebSite = string.Empty;
            string strCNPJ = string.Empty;
            string strCNPJHex = string.Empty;
            // Filled only when the STORE location embeds a password after one of the two
            // separators below. It is passed to CNPJFromXmlFile.Get and nowhere else.
            string CertLocationSpecialPwd = string.Empty;
            // Separator made of the single character with code 1. It is tested before the
            // alternate separator, so it wins when both appear.
            string CertLocationSpecialPW_PATTERN = Convert.ToChar(1).ToString();
            // Alternate three-character separator for the same location/password split, used when
            // the first one does not qualify.
            string CertLocationSpecialPW_PATTERN_ALT = "x0x";
            // Copied from the chosen proxy's Timeout (milliseconds) just before the call, and used
            // only in the error messages. It stays 0 if a failure happens before any proxy was
            // configured.
            int WSTimeout = 0;
            // responseXmlInitialized turns true as soon as a service branch builds its proxy,
            // which separates "unknown service" (code 13) from a handled call. The two Denied
            // flags pick which disposal group runs at the end.
            bool responseXmlInitialized = false; bool legacyWSCallDenied = false; bool newWSCallDenied = false;
            // True for service names starting with "dpec" in any case. It only relaxes the cUF
            // requirement on the header.
            bool thisIsAnDpecInvoke = false;
            #region WebServices Declaration

            // Every proxy local starts as null so the disposal region can pass all of them to
            // DisposeWS. Only the one built by the matched branch is non-null, and the rest are
            // skipped.
            WSNfeCancelamento2.NfeCancelamento2 NfeCancel = null;
            WSNfeConsulta2.NfeConsulta2 NfeCons = null;
            WSNfeInutilizacao2.NfeInutilizacao2 NfeInut = null;
            WSNfeRecepcao2.NfeRecepcao2 NfeRec = null;
            WSNfeRetRecepcao2.NfeRetRecepcao2 NfeRetRec = null;
            WSNfeStatusServico2.NfeStatusServico2 NfeStatus = null;
            WSRecepcaoEvento.RecepcaoEvento recepcaoEvento = null;
            WSDPecConsulta.SCEConsultaRFB dpecCons = null;
            WSDPecRecepcao.SCERecepcaoRFB dpecReceb = null;

            //NFeAutorization Version 3.10
            WSNFeAutorizacao.NfeAutorizacao nFeAutorizacao = null;
            // Only one proxy is created per call. These 3.10 authorization locals are filled when
            // the version is exactly "3.10" and the UF is not "41".
            WSNFeRetAutorizacao.NfeRetAutorizacao nFeRetAutorizacao = null;

            //PR (ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR) Version 3.10
            WSNFeAutorizacao3PR41.NfeAutorizacao3 nFeAutorizacao3PR41 = null;
            WSNFeConsulta3PR41.NfeConsulta3 nFeConsulta3PR41 = null;
            WSNFeInutilizacao3PR41.NfeInutilizacao3 nFeInutilizacao3PR41 = null;
            WSNFeRecepcaoEvento3PR41.RecepcaoEvento nFeRecepcaoEvento3PR41 = null;
            WSNFeRetAutorizacao3PR41.NfeRetAutorizacao3 nFeRetAutorizacao3PR41 = null;
            WSNFeStatusServico3PR41.NfeStatusServico3 nFeStatusServico3PR41 = null;

            //BA (ESTADOS QUE USAM NFE-SEFAZ PROPRIA BA) Version 3.10
            WSNfeConsulta2BA29.NfeConsulta2 nFeConsulta2BA29 = null;
            WSNfeConsultaBA29.NfeConsulta nFeConsultaBA29 = null;
            WSNfeInutilizacaoBA29.NfeInutilizacao nFeInutilizacaoBA29 = null;

            //NFeAutorization Version 4.00
            WSNfeAutorizacao4.NFeAutorizacao4 nFeAutorizacao4 = null;
            WSNfeConsulta4.NFeConsultaProtocolo4 nFeConsulta4 = null;
            WSNfeInutilizacao4.NFeInutilizacao4 nFeInutilizacao4 = null;
            WSNfeRetAutorizacao4.NFeRetAutorizacao4 nFeRetAutorizacao4 = null;
            WSNfeStatusServico4.NFeStatusServico4 nFeStatusServico4 = null;
            Web_References.WSNFeRecepcaoEvento4.NFeRecepcaoEvento4 nFeRecepcaoEvento4 = null;

            //AP RS (ESTADOS QUE USAM VAN AMBIENTE NACIONAL RS)
            WSNFeAutorizacao4RS43.NFeAutorizacao4 nFeAutorizacao4RS43 = null;
            WSNFeConsulta4RS43.NFeConsultaProtocolo4 nFeConsulta4RS43 = null;
            WSNFeInutilizacao4RS43.NFeInutilizacao4 nFeInutilizacao4RS43 = null;
            WSNFeRetAutorizacao4RS43.NFeRetAutorizacao4 nFeRetAutorizacao4RS43 = null;
            WSNFeStatusServico4RS43.NfeStatusServico4 nFeStatusServico4RS43 = null;
            WSNFeRecepcaoEvento4RS43.NFeRecepcaoEvento4 nFeRecepcaoEvento4RS43 = null;

            //GO (ESTADOS QUE USAM NFE-SEFAZ NACIONAL GO)
            Web_References.WSNFeAutorizacao4GO.NFeAutorizacao4 nFeAutorizacao4GO = null;
            Web_References.WSNFeConsultaProtocolo4GO.NFeConsultaProtocolo4 nFeConsulta4GO = null;
            Web_References.WSNFeInutilizacao4GO.NFeInutilizacao4 nFeInutilizacao4GO = null;
            Web_References.WSNFeRetAutorizacao4GO.NFeRetAutorizacao4 nFeRetAutorizacao4GO = null;
            Web_References.WSNFeStatusServico4GO.NFeStatusServico4 nFeStatusServico4GO = null;
            Web_References.WSNFeRecepcaoEvento4GO.NFeRecepcaoEvento4 nFeRecepcaoEvento4GO = null;

            //BA (ESTADOS QUE USAM NFE-SEFAZ PROPRIA BA)
            Web_References.WSNFeAutorizacao4BA.NFeAutorizacao4 nFeAutorizacao4BA = null;
            Web_References.WSNFeConsultaProtocolo4BA.NFeConsultaProtocolo4 nFeConsulta4BA = null;
            Web_References.WSNFeInutilizacao4BA.NFeInutilizacao4 nFeInutilizacao4BA = null;
            Web_References.WSNFeRetAutorizacao4BA.NFeRetAutorizacao4 nFeRetAutorizacao4BA = null;
            Web_References.WSNFeStatusServico4BA.NFeStatusServico4 nFeStatusServico4BA = null;
            Web_References.WSNFeRecepcaoEvento4BA.NFeRecepcaoEvento4 nFeRecepcaoEvento4BA = null;

            //MG (ESTADOS QUE USAM NFE-SEFAZ PROPRIA MG)
            WSNFeAutorizacao4MG31.NFeAutorizacao4 nFeAutorizacao4MG31 = null;
            WSNFeConsulta4MG31.NFeConsulta4 nFeConsulta4MG31 = null;
            WSNFeInutilizacao4MG31.NFeInutilizacao4 nFeInutilizacao4MG31 = null;
            WSNFeRetAutorizacao4MG31.NFeRetAutorizacao4 nFeRetAutorizacao4MG31 = null;
            WSNFeStatusServico4MG31.NFeStatusServico4 nFeStatusServico4MG31 = null;
            WSNFeRecepcaoEvento4MG31.NFeRecepcaoEvento4 nFeRecepcaoEvento4MG31 = null;

            Web_References.WSNFeRecepcaoEvento4PR.NFeRecepcaoEvento4 nFeRecepcaoEvento4PR = null;
            Web_References.WSNFeRecepcaoEvento4SVRS.NFeRecepcaoEvento4 nFeRecepcaoEvento4SVRS = null;

            //AP (ESTADOS QUE USAM VAN AMBIENTE NACIONAL)
            WSNFeAutorizacao4SVAN.NFeAutorizacao4 nFeAutorizacao4SVAN = null;
            WSNFeRetAutorizacao4SVAN.NFeRetAutorizacao4 nFeRetAutorizacao4SVAN = null;
            WSNFeInutilizacao4SVAN.NFeInutilizacao4 nFeInutilizacao4SVAN = null;
            WSNFeConsultaProtocolo4SVAN.NFeConsultaProtocolo4 nFeConsulta4SVAN = null;
            WSNFeRecepcaoEvento4SVAN.NFeRecepcaoEvento4 nFeRecepcaoEvento4SVAN = null;
            WSNFeStatusServico4SVAN.NFeStatusServico4 nFeStatusServico4SVAN = null;
            #endregion


            #region Webservice Call

            // Holds the request first (the source document's root element) and is then overwritten
            // by the proxy's response node. The same variable therefore carries data in both
            // directions.
            XmlNode xmlret = null;
            // Result of GetElementsByTagName on the header XML. Only the count and the first item
            // are used.
            XmlNodeList xnHeaderVersionTags = null;
            XmlNodeList xnHeaderUFCodeTags = null;
            // Despite its name, this document is loaded from XMLSourceFile and supplies the SOAP
            // payload. The header values come from xDocDados.
            XmlDocument xdocHdr = null;
            // Loaded from XMLHeaderFile. Only versaoDados and cUF are read from it, and the rest
            // of its content is not forwarded.
            XmlDocument xDocDados = null;
            string strXmlVersion = string.Empty;
            string strXMLUFCode = string.Empty;
            // Certificate NotAfter as text. It is written beside the response file after a
            // successful save.
            string tmp_cert_expiry_date = string.Empty;
            // True when the store location used the "<<name>>" form. The store lookup then gets an
            // empty filter instead of strCNPJHex.
            bool pfxAliasCertLocation = false;

            try
            {
                // Placeholders in case no later branch assigns an outcome. Each validation
                // failure, handler and success path below overwrites both values.
                ReturnCode = 1;
                ReturnText = "Unknown Error";

                //Origem do Certificado: FILE (Modelo A1, A3)
                if (CertOrigin.Trim().ToUpper() != "FILE")
                    CertOrigin = "STORE";

                // The argument checks run in a fixed order: all emptiness tests first, then file
                // existence. An empty source path and a missing source file both yield code 3, and
                // the same holds for the header with code 10. CertOrigin has already been
                // normalised, so any value other than "FILE" (case-insensitive) means STORE.
                if (XMLSourceFile.Trim() == string.Empty)
                {
                    ReturnCode = 3;
                    ReturnText = "Source XML file not specified";
                }
                else if (XMLHeaderFile.Trim() == string.Empty)
                {
                    // A missing header is reported only after the source path was found non-empty.
                    // The caller therefore sees at most one problem per call.
                    ReturnCode = 10;
                    ReturnText = "Header XML file not specified";
                }
                else if (ServiceName.Trim() == string.Empty)
                {
                    ReturnCode = 11;
                    ReturnText = "Service name not specified";
                }
                else if (ServiceEndPoint.Trim() == string.Empty)
                {
                    ReturnCode = 12;
                    ReturnText = "WebService endpoint (address) not specified";
                }
                else if (!File.Exists(XMLSourceFile.Trim()))
                {
                    // Existence is tested on the trimmed path, matching how the file is loaded
                    // later. File.Exists also returns false when access is denied, hence the
                    // wording of the message.
                    ReturnCode = 3;
                    ReturnText = string.Format("Source XML file [{0}] not found, or you don't have sufficient rights on it", XMLSourceFile.Trim());
                }
                else if (!File.Exists(XMLHeaderFile.Trim()))
                {
                    ReturnCode = 10;
                    ReturnText = string.Format("Header XML file [{0}] not found, or you don't have sufficient rights on it", XMLHeaderFile.Trim());
                }
                else
                {
                    // The certificate checks run only once both XML files exist. A FILE origin
                    // needs an existing file, while a STORE location is not checked here and only
                    // fails later as code 5.
                    if (CertLocation.Trim() == string.Empty)
                    {
                        ReturnCode = 4;
                        ReturnText = "Certificate location not specified";
                    }
                    else if (CertOrigin.Trim().ToUpper() == "FILE" && !File.Exists(CertLocation.Trim()))
                    {
                        // Only FILE origins are checked against the file system. A store name is
                        // never treated as a path.
                        ReturnCode = 4;
                        ReturnText = string.Format("Certificate file [{0}] not found, or you don't have sufficient rights on it", CertLocation.Trim());
                    }
                    else
                    {
                        // FILE origin: the PFX/certificate file is read directly, with or without
                        // a password, and wrapped in X509Certificate2 so HasPrivateKey and
                        // NotAfter are available below.
                        if (CertOrigin.Trim().ToUpper() == "FILE")
                        {
                            //<<<</certificado.pfx>>>> (((read source certificate file)))
                            if (CertLocationPwd.Trim() == string.Empty)
                            {
                                // With no password, the single-argument constructor is used. A
                                // password-protected PFX then makes it throw, which ends as code
                                // 2.
                                clientCertificate = new X509Certificate2(new X509Certificate(CertLocation.Trim()));
                            }
                            else
                            {
                                // Password and path are both trimmed, so leading or trailing
                                // spaces in the real password cannot be passed through this
                                // argument.
                                clientCertificate = new X509Certificate2(new X509Certificate(CertLocation.Trim(), CertLocationPwd.Trim()));
                            }
                        }
                        else //Origem do Certificado: STORE (Modelo A3)
                        {
                            // Splits "location<sep>password" for STORE origins. IndexOf > 0
                            // requires at least one character before the separator, and the upper
                            // bound requires at least one after it. For example, "MY" + char(1) +
                            // "abc" has the separator at index 2 and length 6, and 2 < 5, so the
                            // password is "abc" and the location "MY". A separator at the start or
                            // the end leaves the location unchanged.
                            if (CertLocation.IndexOf(CertLocationSpecialPW_PATTERN) > 0 &&
                                CertLocation.IndexOf(CertLocationSpecialPW_PATTERN) < CertLocation.Length - (CertLocationSpecialPW_PATTERN.Length))
                            {
                                // The password takes everything after the first separator, so
                                // later separators become part of the password.
                                CertLocationSpecialPwd = CertLocation.Substring(CertLocation.IndexOf(CertLocationSpecialPW_PATTERN) + CertLocationSpecialPW_PATTERN.Length);
                                // CertLocation is reassigned here, so the alias check and the
                                // error messages below see only the part before the separator.
                                CertLocation = CertLocation.Substring(0, CertLocation.IndexOf(CertLocationSpecialPW_PATTERN));
                            }
                            else if (CertLocation.IndexOf(CertLocationSpecialPW_PATTERN_ALT) > 0 &&
                                        CertLocation.IndexOf(CertLocationSpecialPW_PATTERN_ALT) < CertLocation.Length - (CertLocationSpecialPW_PATTERN_ALT.Length))
                            {
                                // Alternate separator: "MYx0xabc" has index 2, 2 < 8 - 3, which
                                // gives password "abc" and location "MY". It is reached only when
                                // the character-1 separator did not qualify.
                                CertLocationSpecialPwd = CertLocation.Substring(CertLocation.IndexOf(CertLocationSpecialPW_PATTERN_ALT) + CertLocationSpecialPW_PATTERN_ALT.Length);
                                CertLocation = CertLocation.Substring(0, CertLocation.IndexOf(CertLocationSpecialPW_PATTERN_ALT));
                            }
                            // The alias test runs after the password split. A value such as
                            // "<<name>>x0xpwd" is therefore first cut to "<<name>>" and then
                            // recognised.
                            pfxAliasCertLocation = CertLocation.Trim().StartsWith(CERT_SPECIAL_PREFIX) && CertLocation.Trim().EndsWith(CERT_SPECIAL_SUFFIX);
                            if (pfxAliasCertLocation)
                            {
                                // Strips the markers from the trimmed text. The remaining name is
                                // trimmed again when passed to GetCertificate.
                                CertLocation = CertLocation.Trim().Substring(CERT_SPECIAL_PREFIX.Length, CertLocation.Trim().Length - (CERT_SPECIAL_PREFIX.Length + CERT_SPECIAL_SUFFIX.Length));
                            }
                            // Reads the CNPJ and its hex codes from the source XML. The CNPJ
                            // appears in the code-5 error text; the hex codes narrow the store
                            // lookup unless the alias form was used.
                            CNPJFromXmlFile.Get(XMLSourceFile, CertLocationSpecialPwd, ref strCNPJ, ref strCNPJHex);
                            // The store helper is created per call and is used only for this
                            // lookup.
                            wCstore = new WinCertificatesStore();
                            // The alias form sends an empty filter, so the lookup relies on the
                            // location alone. Otherwise the CNPJ hex codes read from the source
                            // XML narrow the match.
                            clientCertificate = wCstore.GetCertificate(CertLocation.Trim(), pfxAliasCertLocation? string.Empty: strCNPJHex);
                        }

                        // Both origins meet here. A null certificate gives code 5, and the message
                        // names origin, location and strCNPJ. That CNPJ is filled only on the
                        // STORE path, so FILE failures show an empty CNPJ.
                        if (clientCertificate == null)
                        {
                            ReturnCode = 5;
                            // In practice the FILE path does not reach this with null: constructor
                            // failures throw and end as code 2 instead.
                            ReturnText = string.Format("Failed to load certificate [{0}/{1}] for CNPJ {2}", CertOrigin.Trim(), CertLocation.Trim(), strCNPJ);
                        }
                        else if (!clientCertificate.HasPrivateKey)
                        {
                            // Client authentication over TLS needs the private key, so a
                            // certificate without one is rejected before any network or XML work
                            // starts.
                            ReturnCode = 6;
                            ReturnText = string.Format("Certificate [{0}/{1}] has no private key", CertOrigin.Trim(), CertLocation.Trim());
                        }
                        else
                        {
                            // Custom format with quoted separators, so the text is day/month/year
                            // hour:minute:second,milliseconds whatever the current culture.
                            // NotAfter is expressed in local time.
                            tmp_cert_expiry_date = string.Format("{0:dd'/'MM'/'yyyy' 'HH':'mm':'ss','fff}", clientCertificate.NotAfter);

                            // The proxy is configured only when ProxyServer is non-blank.
                            // Otherwise proxy stays null and the proxies keep their default proxy
                            // handling.
                            if (ProxyServer.Trim() != string.Empty)
                            {
                                if (ProxyServer.Trim().IndexOf(":") < 0)
                                {
                                    ProxyServer = ProxyServer.Trim() + ":80";
                                }

                                // The WebProxy constructor parses the address and throws on an
                                // invalid value, which ends as code 2.
                                proxy = new WebProxy(ProxyServer.Trim());
                                // Local addresses go direct instead of through the proxy.
                                proxy.BypassProxyOnLocal = true;
                                // The logged-on user's credentials are the default. They are
                                // replaced below only when both user and password are non-blank,
                                // so giving just one of them keeps the defaults.
                                proxy.Credentials = CredentialCache.DefaultCredentials;

                                if (ProxyUser.Trim() != string.Empty && ProxyPwd.Trim() != string.Empty)
                                {
                                    // Trimmed user and password build the NetworkCredential that
                                    // replaces the default credentials.
                                    myCred = new NetworkCredential(ProxyUser.Trim(), ProxyPwd.Trim());
                                    proxy.Credentials = myCred;
                                }

                                // Also installed as the process-wide default proxy, so later
                                // requests made elsewhere in the process use it too. The chosen
                                // SOAP proxy additionally gets it explicitly below.
                                WebRequest.DefaultWebProxy = proxy;
                            }

                            // With the constant set to true, newWSCallDenied is true and
                            // legacyWSCallDenied false. Execution therefore goes through the
                            // dispatch block and the second disposal group.
                            const bool delWSFeBypass = true;
                            // newWSCallDenied selects the dispatch block below and, at the end,
                            // the disposal group for the namespaced proxies.
                            newWSCallDenied = delWSFeBypass;
                            legacyWSCallDenied = !newWSCallDenied;

                            // Case-insensitive prefix test on the trimmed name. "DPecRecepcao" and
                            // "dpecconsulta" both qualify, as would any unknown name beginning
                            // with "dpec".
                            thisIsAnDpecInvoke = ServiceName.Trim().ToLower().StartsWith("dpec");

                            // When this holds, the call is refused with a bypass fault. The
                            // SoapException handler turns it into code 14, and the UF text is
                            // empty because the header has not been read yet.
                            if (legacyWSCallDenied)
                            {
                                //throw self. http error
                                throw GenerateSOAPException(string.Format(SERVICES_REVOKED, "1.x WebServices"), strXMLUFCode, true); //strXMLUFCode unisgned, it's only a dummy here..
                            }
                            #region calldispatch

                            // Dispatch: load both XML files, read version and UF, then pick a
                            // proxy by service name, version and UF code.
                            if (newWSCallDenied)
                            {
                                // A malformed or unreadable source file makes Load throw, which
                                // ends as code 2 with no proxy created.
                                xdocHdr = new XmlDocument();
                                xdocHdr.Load(XMLSourceFile.Trim());
                                // The root element is the request body for every service. The
                                // header file's content is never sent as-is.
                                xmlret = xdocHdr.DocumentElement;

                                // The header file is parsed only to pull versaoDados and cUF.
                                xDocDados = new XmlDocument();
                                xDocDados.Load(XMLHeaderFile.Trim());

                                //Get Version
                                xnHeaderVersionTags = xDocDados.GetElementsByTagName(HEADER_VDADOS_CONST);

                                //Get UF
                                xnHeaderUFCodeTags = xDocDados.GetElementsByTagName(HEADER_UF_CONST);

                                // The version is mandatory. A missing tag throws, and the general
                                // handler reports it as code 2.
                                if (xnHeaderVersionTags.Count < 1)
                                {
                                    throw new System.Exception(string.Format("Tag ({0}) not found on header xml file", HEADER_VDADOS_CONST));
                                }
                                else
                                {
                                    // InnerText is used untrimmed. A value such as " 4.00" would
                                    // still pass the "!= 3.10" tests but not the RecepcaoEvento
                                    // "4.00" test.
                                    strXmlVersion = xnHeaderVersionTags.Item(0).InnerText;
                                }

                                //not required for all (versions) calls
                                if (xnHeaderUFCodeTags.Count < 1 && !thisIsAnDpecInvoke)
                                {
                                    // A non-dpec call without cUF is reported as code 2.
                                    throw new System.Exception(string.Format("Tag ({0}) not found on header xml file", HEADER_UF_CONST));
                                }
                                else
                                {
                                    // DPec calls without cUF get an empty UF. Calls with the tag
                                    // still use its first value.
                                    strXMLUFCode = xnHeaderUFCodeTags.Count > 0? xnHeaderUFCodeTags.Item(0).InnerText : string.Empty;
                                }

                                // Each branch compares the trimmed, lowercased name with a
                                // lowercased literal, so the match ignores case. Every branch
                                // follows one pattern: build the proxy, select SOAP 1.2, set Url,
                                // attach the certificate, set the flag, attach the proxy, record
                                // the endpoint and timeout, optionally fill a header object, call,
                                // and throw on null.
                                if (ServiceName.Trim().ToLower() == "NfeRecepcao".ToLower())
                                {
                                    // NfeRecepcao always uses the version-2 proxy, whatever
                                    // versaoDados says.
                                    NfeRec = new WSNfeRecepcao2.NfeRecepcao2();
                                    // All proxies in this method are switched to SOAP 1.2.
                                    NfeRec.SoapVersion = SoapProtocolVersion.Soap12;
                                    // The endpoint always comes from the caller. The proxy's
                                    // generated default URL is replaced on every path.
                                    NfeRec.Url = ServiceEndPoint.Trim();
                                    // The same certificate instance is added to the single proxy
                                    // created for this call.
                                    NfeRec.ClientCertificates.Add(clientCertificate);
                                    // Set before the call. Every later failure throws instead of
                                    // returning, so reaching the response-writing code with this
                                    // flag true means xmlret holds a non-null reply.
                                    responseXmlInitialized = true;

                                    // Explicit assignment is needed only when a proxy was
                                    // configured. Otherwise the proxy keeps its default setting.
                                    if (proxy != null)
                                    {
                                        NfeRec.Proxy = proxy;
                                    }
                                    // Recorded so both web-failure handlers can append the site
                                    // address to ReturnText.
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    // Read before the call, so a timeout message can report the
                                    // timeout that was in force, in whole seconds.
                                    WSTimeout = NfeRec.Timeout;
                                    // The version-2 and 3.10 proxies take a SOAP header object
                                    // carrying cUF and versaoDados from the header file. The 4.00
                                    // proxies in this method are not given one.
                                    NfeRec.nfeCabecMsgValue = new WSNfeRecepcao2.nfeCabecMsg();
                                    NfeRec.nfeCabecMsgValue.cUF = strXMLUFCode;
                                    NfeRec.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                    // The request element goes in and the response node comes
                                    // back, reusing the same variable.
                                    xmlret = NfeRec.nfeRecepcaoLote2(xmlret);

                                    // A null reply becomes an InvokeFailed fault that names this
                                    // proxy and the UF code.
                                    if (xmlret == null)
                                    {
                                        throw GenerateSOAPException(NfeRec.ToString(), strXMLUFCode, false);
                                    }
                                }
                                //NFEAutorizacao========================================
                                else if (ServiceName.Trim().ToLower() == "NfeAutorizacao".ToLower())
                                {
                                    //NFEAutorizacao Version 4.00
                                    if (strXmlVersion != "3.10")
                                    {
                                        // Any version text other than exactly "3.10" reaches this
                                        // 4.00 branch, including "4.00" and an empty string. The
                                        // UF codes are exact string matches, so "029" or " 29"
                                        // fall through to the generic proxy.
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeAutorizacao4BA = new Web_References.WSNFeAutorizacao4BA.NFeAutorizacao4();
                                            nFeAutorizacao4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4BA.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4BA.Timeout;

                                            // The BA 4.00 authorization proxy receives no header
                                            // object: only the body element is sent.
                                            xmlret = nFeAutorizacao4BA.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31")
                                        {
                                            nFeAutorizacao4MG31 = new WSNFeAutorizacao4MG31.NFeAutorizacao4();
                                            nFeAutorizacao4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4MG31.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4MG31.Timeout;

                                            // The MG31 proxy exposes its operation as
                                            // NFeAutorizacao4Lote, unlike the nfeAutorizacaoLote
                                            // name used by the other 4.00 authorization proxies.
                                            xmlret = nFeAutorizacao4MG31.NFeAutorizacao4Lote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")
                                        {
                                            nFeAutorizacao4RS43 = new WSNFeAutorizacao4RS43.NFeAutorizacao4();
                                            nFeAutorizacao4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4RS43.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4RS43.Timeout;

                                            // RS43 uses the same operation name as the generic
                                            // proxy but its own proxy class.
                                            xmlret = nFeAutorizacao4RS43.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52")
                                        {
                                            nFeAutorizacao4GO = new Web_References.WSNFeAutorizacao4GO.NFeAutorizacao4();
                                            nFeAutorizacao4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4GO.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4GO.Timeout;

                                            // The GO proxy likewise receives only the body
                                            // element.
                                            xmlret = nFeAutorizacao4GO.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21") 
                                        {
                                            // UF code "21" selects the SVAN proxy family.
                                            nFeAutorizacao4SVAN = new WSNFeAutorizacao4SVAN.NFeAutorizacao4();
                                            nFeAutorizacao4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4SVAN.Timeout;

                                            xmlret = nFeAutorizacao4SVAN.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Fallback for every UF code not listed above,
                                            // including an empty one.
                                            nFeAutorizacao4 = new WSNfeAutorizacao4.NFeAutorizacao4();
                                            nFeAutorizacao4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao4.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao4.Timeout;

                                            xmlret = nFeAutorizacao4.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFEAutorizacao Version 3.10
                                    else
                                    {
                                        // para casos onde os WS de autorizacao v3.10 e v4.00.. sao diferentes entre si.. segue o exemplo..
                                        if (strXMLUFCode == "41") //ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR
                                        {
                                            // 3.10 authorization with UF code "41" uses the PR41
                                            // proxy, which takes a header object like the generic
                                            // 3.10 one.
                                            nFeAutorizacao3PR41 = new WSNFeAutorizacao3PR41.NfeAutorizacao3();
                                            nFeAutorizacao3PR41.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao3PR41.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao3PR41.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao3PR41.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao3PR41.Timeout;
                                            // The header object is rebuilt per call and copies cUF
                                            // and versaoDados exactly as read from the header
                                            // file.
                                            nFeAutorizacao3PR41.nfeCabecMsgValue = new WSNFeAutorizacao3PR41.nfeCabecMsg();
                                            nFeAutorizacao3PR41.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeAutorizacao3PR41.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            xmlret = nFeAutorizacao3PR41.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao3PR41.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // 3.10 fallback for every UF code except "41".
                                            nFeAutorizacao = new WSNFeAutorizacao.NfeAutorizacao();
                                            nFeAutorizacao.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeAutorizacao.Url = ServiceEndPoint.Trim();
                                            nFeAutorizacao.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeAutorizacao.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeAutorizacao.Timeout;
                                            nFeAutorizacao.nfeCabecMsgValue = new WSNFeAutorizacao.nfeCabecMsg();
                                            nFeAutorizacao.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeAutorizacao.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            xmlret = nFeAutorizacao.nfeAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeAutorizacao.ToString(), strXMLUFCode, false);
                                            }
                                        }                                        
                                    }
                                    //NFeRetAutorizacao==================================                                    
                                }
                                else if (ServiceName.Trim().ToLower() == "NfeRetRecepcao".ToLower())
                                {
                                    // NfeRetRecepcao always uses the version-2 proxy with a
                                    // header, whatever the version.
                                    NfeRetRec = new WSNfeRetRecepcao2.NfeRetRecepcao2();
                                    NfeRetRec.SoapVersion = SoapProtocolVersion.Soap12;
                                    NfeRetRec.Url = ServiceEndPoint.Trim();
                                    NfeRetRec.ClientCertificates.Add(clientCertificate);
                                    responseXmlInitialized = true;

                                    if (proxy != null)
                                    {
                                        NfeRetRec.Proxy = proxy;
                                    }
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    WSTimeout = NfeRetRec.Timeout;
                                    NfeRetRec.nfeCabecMsgValue = new WSNfeRetRecepcao2.nfeCabecMsg();
                                    NfeRetRec.nfeCabecMsgValue.cUF = strXMLUFCode;
                                    NfeRetRec.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                    // Operation name nfeRetRecepcao2, the version-2 counterpart of
                                    // the authorization-result query.
                                    xmlret = NfeRetRec.nfeRetRecepcao2(xmlret);

                                    if (xmlret == null)
                                    {
                                        throw GenerateSOAPException(NfeRetRec.ToString(), strXMLUFCode, false);
                                    }
                                }
                                else if (ServiceName.Trim().ToLower() == "NfeRetAutorizacao".ToLower())
                                {
                                    //NFeRetAutorizacao Version 4.00
                                    if (strXmlVersion != "3.10")
                                    {
                                        // Same UF map as the 4.00 authorization branch: 29, 31,
                                        // 43, 52 and 21 get their own proxies, and any other code
                                        // uses the generic one.
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeRetAutorizacao4BA = new Web_References.WSNFeRetAutorizacao4BA.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4BA.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4BA.Timeout;
                                            xmlret = nFeRetAutorizacao4BA.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31") 
                                        {
                                            nFeRetAutorizacao4MG31 = new WSNFeRetAutorizacao4MG31.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4MG31.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4MG31.Timeout;
                                            // The MG31 result proxy's operation is
                                            // nfeRetAutorizacao4, not nfeRetAutorizacaoLote.
                                            xmlret = nFeRetAutorizacao4MG31.nfeRetAutorizacao4(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")
                                        {
                                            nFeRetAutorizacao4RS43 = new WSNFeRetAutorizacao4RS43.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4RS43.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4RS43.Timeout;
                                            xmlret = nFeRetAutorizacao4RS43.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52")
                                        {
                                            nFeRetAutorizacao4GO = new Web_References.WSNFeRetAutorizacao4GO.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4GO.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4GO.Timeout;
                                            xmlret = nFeRetAutorizacao4GO.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21")
                                        {
                                            // SVAN result query for UF code "21". No header object
                                            // is set.
                                            nFeRetAutorizacao4SVAN = new WSNFeRetAutorizacao4SVAN.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4SVAN.Timeout;
                                            xmlret = nFeRetAutorizacao4SVAN.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Generic 4.00 result proxy for UF codes not matched
                                            // above.
                                            nFeRetAutorizacao4 = new WSNfeRetAutorizacao4.NFeRetAutorizacao4();
                                            nFeRetAutorizacao4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao4.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao4.Timeout;
                                            xmlret = nFeRetAutorizacao4.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFeRetAutorizacao Version 3.10
                                    else
                                    {
                                        // para casos onde os WS de autorizacao v3.10 e v4.00.. sao diferentes entre si.. segue o exemplo..
                                        if (strXMLUFCode == "41") //ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR
                                        {
                                            // 3.10 result query for UF code "41". Its operation is
                                            // named nfeRetAutorizacao, without the Lote suffix.
                                            nFeRetAutorizacao3PR41 = new WSNFeRetAutorizacao3PR41.NfeRetAutorizacao3();
                                            nFeRetAutorizacao3PR41.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao3PR41.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao3PR41.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao3PR41.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao3PR41.Timeout;
                                            nFeRetAutorizacao3PR41.nfeCabecMsgValue = new WSNFeRetAutorizacao3PR41.nfeCabecMsg();
                                            nFeRetAutorizacao3PR41.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeRetAutorizacao3PR41.nfeCabecMsgValue.versaoDados = strXmlVersion;

                                            // The PR41 result call happens after its header object
                                            // is filled, so cUF and versaoDados travel in the SOAP
                                            // header.
                                            xmlret = nFeRetAutorizacao3PR41.nfeRetAutorizacao(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao3PR41.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // 3.10 result fallback for every UF code except "41",
                                            // also with a header object.
                                            nFeRetAutorizacao = new WSNFeRetAutorizacao.NfeRetAutorizacao();
                                            nFeRetAutorizacao.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRetAutorizacao.Url = ServiceEndPoint.Trim();
                                            nFeRetAutorizacao.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRetAutorizacao.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRetAutorizacao.Timeout;
                                            nFeRetAutorizacao.nfeCabecMsgValue = new WSNFeRetAutorizacao.nfeCabecMsg();
                                            nFeRetAutorizacao.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeRetAutorizacao.nfeCabecMsgValue.versaoDados = strXmlVersion;

                                            xmlret = nFeRetAutorizacao.nfeRetAutorizacaoLote(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRetAutorizacao.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                }
                                //NFeStatusServico=================================
                                else if (ServiceName.Trim().ToLower() == "NfeStatusServico".ToLower())
                                {
                                    //NFeStatusServico Version 4.00
                                    if (strXmlVersion != "3.10")
                                    {
                                        // Status service: same UF map as authorization for any
                                        // version other than "3.10".
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeStatusServico4BA = new Web_References.WSNFeStatusServico4BA.NFeStatusServico4();
                                            nFeStatusServico4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4BA.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4BA.Timeout;
                                            // The BA status proxy exposes nfeStatusServicoNF, as
                                            // do RS43, GO, SVAN and the generic 4.00 proxy.
                                            xmlret = nFeStatusServico4BA.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31") 
                                        {
                                            nFeStatusServico4MG31 = new WSNFeStatusServico4MG31.NFeStatusServico4();
                                            nFeStatusServico4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4MG31.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4MG31.Timeout;
                                            // The MG31 status proxy uses its own operation name,
                                            // nfeStatusServico4.
                                            xmlret = nFeStatusServico4MG31.nfeStatusServico4(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")
                                        {
                                            nFeStatusServico4RS43 = new WSNFeStatusServico4RS43.NfeStatusServico4();
                                            nFeStatusServico4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4RS43.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4RS43.Timeout;
                                            // RS43 status proxy for UF code "43", without a header
                                            // object.
                                            xmlret = nFeStatusServico4RS43.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52")
                                        {
                                            nFeStatusServico4GO = new Web_References.WSNFeStatusServico4GO.NFeStatusServico4();
                                            nFeStatusServico4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4GO.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4GO.Timeout;
                                            xmlret = nFeStatusServico4GO.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21")
                                        {
                                            // SVAN status proxy for UF code "21".
                                            nFeStatusServico4SVAN = new WSNFeStatusServico4SVAN.NFeStatusServico4();
                                            nFeStatusServico4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4SVAN.Timeout;
                                            xmlret = nFeStatusServico4SVAN.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Generic 4.00 status proxy for UF codes not matched
                                            // above.
                                            nFeStatusServico4 = new WSNfeStatusServico4.NFeStatusServico4();
                                            nFeStatusServico4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico4.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico4.Timeout;
                                            xmlret = nFeStatusServico4.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFeStatusServico Version 3.10
                                    else
                                    {
                                        // para casos onde os WS de autorizacao v3.10 e v4.00.. sao diferentes entre si..segue o exemplo..
                                        if (strXMLUFCode == "41" && strXmlVersion.StartsWith("3."))//ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR
                                        {
                                            // Inside the 3.10 branch the version is exactly
                                            // "3.10", so the StartsWith test passes and UF code
                                            // "41" alone selects the PR41 status proxy.
                                            nFeStatusServico3PR41 = new WSNFeStatusServico3PR41.NfeStatusServico3();
                                            nFeStatusServico3PR41.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeStatusServico3PR41.Url = ServiceEndPoint.Trim();
                                            nFeStatusServico3PR41.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeStatusServico3PR41.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeStatusServico3PR41.Timeout;
                                            nFeStatusServico3PR41.nfeCabecMsgValue = new WSNFeStatusServico3PR41.nfeCabecMsg();
                                            nFeStatusServico3PR41.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeStatusServico3PR41.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            xmlret = nFeStatusServico3PR41.nfeStatusServicoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeStatusServico3PR41.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // 3.10 status for UF codes other than "41" goes
                                            // through the version-2 proxy class, with a header
                                            // that carries the actual versaoDados.
                                            NfeStatus = new WSNfeStatusServico2.NfeStatusServico2();
                                            NfeStatus.SoapVersion = SoapProtocolVersion.Soap12;
                                            NfeStatus.Url = ServiceEndPoint.Trim();
                                            NfeStatus.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                NfeStatus.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = NfeStatus.Timeout;
                                            NfeStatus.nfeCabecMsgValue = new WSNfeStatusServico2.nfeCabecMsg();
                                            NfeStatus.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            NfeStatus.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            // Operation nfeStatusServicoNF2 on the version-2
                                            // proxy.
                                            xmlret = NfeStatus.nfeStatusServicoNF2(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(NfeStatus.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFeInutilizacao===================================
                                }
                                else if (ServiceName.Trim().ToLower() == "NfeInutilizacao".ToLower())
                                {
                                    //NFeInutilizacao Version 4.00
                                    if (strXmlVersion != "3.10")
                                    {
                                        // Inutilização: same 4.00 UF map as the other services.
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeInutilizacao4BA = new Web_References.WSNFeInutilizacao4BA.NFeInutilizacao4();
                                            nFeInutilizacao4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4BA.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4BA.Timeout;
                                            // Operation nfeInutilizacaoNF, shared by the BA, RS43,
                                            // GO, SVAN and generic 4.00 proxies.
                                            xmlret = nFeInutilizacao4BA.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31") 
                                        {
                                            nFeInutilizacao4MG31 = new WSNFeInutilizacao4MG31.NFeInutilizacao4();
                                            nFeInutilizacao4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4MG31.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4MG31.Timeout;
                                            // The MG31 proxy's operation is named
                                            // nfeInutilizacao4.
                                            xmlret = nFeInutilizacao4MG31.nfeInutilizacao4(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")
                                        {
                                            nFeInutilizacao4RS43 = new WSNFeInutilizacao4RS43.NFeInutilizacao4();
                                            nFeInutilizacao4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4RS43.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4RS43.Timeout;
                                            xmlret = nFeInutilizacao4RS43.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52")
                                        {
                                            nFeInutilizacao4GO = new Web_References.WSNFeInutilizacao4GO.NFeInutilizacao4();
                                            nFeInutilizacao4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4GO.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4GO.Timeout;
                                            xmlret = nFeInutilizacao4GO.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21")
                                        {
                                            // SVAN inutilização for UF code "21".
                                            nFeInutilizacao4SVAN = new WSNFeInutilizacao4SVAN.NFeInutilizacao4();
                                            nFeInutilizacao4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4SVAN.Timeout;
                                            xmlret = nFeInutilizacao4SVAN.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Generic 4.00 inutilização fallback.
                                            nFeInutilizacao4 = new WSNfeInutilizacao4.NFeInutilizacao4();
                                            nFeInutilizacao4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao4.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao4.Timeout;
                                            xmlret = nFeInutilizacao4.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFeInutilizacao Version 3.10
                                    else
                                    {
                                        // para casos onde os WS de autorizacao v3.10 e v4.00.. sao diferentes entre si.. segue o exemplo..
                                        if (strXMLUFCode == "41" && strXmlVersion.StartsWith("3."))//ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR
                                        {
                                            // 3.10 inutilização has two state-specific paths, "41"
                                            // (PR41) and "29" (BA29). Any other UF uses the
                                            // version-2 proxy.
                                            nFeInutilizacao3PR41 = new WSNFeInutilizacao3PR41.NfeInutilizacao3();
                                            nFeInutilizacao3PR41.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacao3PR41.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacao3PR41.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacao3PR41.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacao3PR41.Timeout;
                                            nFeInutilizacao3PR41.nfeCabecMsgValue = new WSNFeInutilizacao3PR41.nfeCabecMsg();
                                            nFeInutilizacao3PR41.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeInutilizacao3PR41.nfeCabecMsgValue.versaoDados = strXmlVersion;

                                            xmlret = nFeInutilizacao3PR41.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacao3PR41.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "29" && strXmlVersion.StartsWith("3.")) //ESTADOS QUE USAM NFE-SEFAZ PROPRIA BA
                                        {
                                            // The BA29 inutilização proxy takes a header object,
                                            // unlike the BA 4.00 proxy.
                                            nFeInutilizacaoBA29 = new WSNfeInutilizacaoBA29.NfeInutilizacao();
                                            nFeInutilizacaoBA29.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeInutilizacaoBA29.Url = ServiceEndPoint.Trim();
                                            nFeInutilizacaoBA29.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeInutilizacaoBA29.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeInutilizacaoBA29.Timeout;
                                            nFeInutilizacaoBA29.nfeCabecMsgValue = new WSNfeInutilizacaoBA29.nfeCabecMsg();
                                            nFeInutilizacaoBA29.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeInutilizacaoBA29.nfeCabecMsgValue.versaoDados = strXmlVersion;

                                            xmlret = nFeInutilizacaoBA29.nfeInutilizacaoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeInutilizacaoBA29.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Version-2 proxy used for 3.10 inutilização outside
                                            // UF codes 41 and 29.
                                            NfeInut = new WSNfeInutilizacao2.NfeInutilizacao2();
                                            NfeInut.SoapVersion = SoapProtocolVersion.Soap12;
                                            NfeInut.Url = ServiceEndPoint.Trim();
                                            NfeInut.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                NfeInut.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = NfeInut.Timeout;
                                            NfeInut.nfeCabecMsgValue = new WSNfeInutilizacao2.nfeCabecMsg();
                                            NfeInut.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            NfeInut.nfeCabecMsgValue.versaoDados = strXmlVersion;

                                            // Operation nfeInutilizacaoNF2, sent with the header
                                            // object filled just above.
                                            xmlret = NfeInut.nfeInutilizacaoNF2(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(NfeInut.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        
                                    }
                                }
                                //NFeConsulta=======================================
                                else if (ServiceName.Trim().ToLower() == "NfeConsulta".ToLower())
                                {
                                    //NFeConsulta Version 4.00
                                    if (strXmlVersion != "3.10")
                                    {
                                        // Consulta (protocol query): same 4.00 UF map as the other
                                        // services.
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeConsulta4BA = new Web_References.WSNFeConsultaProtocolo4BA.NFeConsultaProtocolo4();
                                            nFeConsulta4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4BA.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4BA.Timeout;
                                            // Operation nfeConsultaNF on the BA 4.00
                                            // protocol-query proxy, which RS43, GO, SVAN and the
                                            // generic proxy share.
                                            xmlret = nFeConsulta4BA.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31") 
                                        {
                                            nFeConsulta4MG31 = new WSNFeConsulta4MG31.NFeConsulta4();
                                            nFeConsulta4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4MG31.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4MG31.Timeout;
                                            // The MG31 query proxy is a differently named class
                                            // (NFeConsulta4) with operation nfeConsulta4.
                                            xmlret = nFeConsulta4MG31.nfeConsulta4(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")//4.00
                                        {
                                            nFeConsulta4RS43 = new WSNFeConsulta4RS43.NFeConsultaProtocolo4();
                                            nFeConsulta4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4RS43.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4RS43.Timeout;
                                            // RS43 protocol query for UF code "43".
                                            xmlret = nFeConsulta4RS43.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52") 
                                        {
                                            nFeConsulta4GO = new Web_References.WSNFeConsultaProtocolo4GO.NFeConsultaProtocolo4();
                                            nFeConsulta4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4GO.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4GO.Timeout;
                                            xmlret = nFeConsulta4GO.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21") 
                                        {
                                            // SVAN protocol query for UF code "21".
                                            nFeConsulta4SVAN = new WSNFeConsultaProtocolo4SVAN.NFeConsultaProtocolo4();
                                            nFeConsulta4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4SVAN.Timeout;
                                            xmlret = nFeConsulta4SVAN.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // Generic 4.00 protocol query for unmatched UF codes.
                                            nFeConsulta4 = new WSNfeConsulta4.NFeConsultaProtocolo4();
                                            nFeConsulta4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta4.Url = ServiceEndPoint.Trim();
                                            nFeConsulta4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta4.Timeout;
                                            xmlret = nFeConsulta4.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                    //NFeConsulta Version 3.10
                                    else
                                    {
                                        // para casos onde os WS de autorizacao v3.10 e v4.00.. sao diferentes entre si.. segue o exemplo..
                                        if (strXMLUFCode == "29")//ESTADOS QUE USAM NFE-SEFAZ PROPRIA BA
                                        {
                                            if (strXmlVersion.StartsWith("3."))
                                            {
                                                // For UF code "29" with a "3." version, the BA29
                                                // consulta proxy is used with a header object.
                                                nFeConsultaBA29 = new WSNfeConsultaBA29.NfeConsulta();
                                                nFeConsultaBA29.SoapVersion = SoapProtocolVersion.Soap12;
                                                nFeConsultaBA29.Url = ServiceEndPoint.Trim();
                                                nFeConsultaBA29.ClientCertificates.Add(clientCertificate);
                                                responseXmlInitialized = true;

                                                if (proxy != null)
                                                {
                                                    nFeConsultaBA29.Proxy = proxy;
                                                }
                                                strServiceHostWebSite = ServiceEndPoint.Trim();
                                                WSTimeout = nFeConsultaBA29.Timeout;
                                                nFeConsultaBA29.nfeCabecMsgValue = new WSNfeConsultaBA29.nfeCabecMsg();
                                                nFeConsultaBA29.nfeCabecMsgValue.cUF = strXMLUFCode;
                                                nFeConsultaBA29.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                                xmlret = nFeConsultaBA29.nfeConsultaNF(xmlret);

                                                if (xmlret == null)
                                                {
                                                    throw GenerateSOAPException(nFeConsultaBA29.ToString(), strXMLUFCode, false);
                                                }
                                            }
                                            else
                                            {
                                                nFeConsulta2BA29 = new WSNfeConsulta2BA29.NfeConsulta2();
                                                nFeConsulta2BA29.SoapVersion = SoapProtocolVersion.Soap12;
                                                nFeConsulta2BA29.Url = ServiceEndPoint.Trim();
                                                nFeConsulta2BA29.ClientCertificates.Add(clientCertificate);
                                                responseXmlInitialized = true;

                                                if (proxy != null)
                                                {
                                                    nFeConsulta2BA29.Proxy = proxy;
                                                }
                                                strServiceHostWebSite = ServiceEndPoint.Trim();
                                                WSTimeout = nFeConsulta2BA29.Timeout;
                                                nFeConsulta2BA29.nfeCabecMsgValue = new WSNfeConsulta2BA29.nfeCabecMsg();
                                                nFeConsulta2BA29.nfeCabecMsgValue.cUF = strXMLUFCode;
                                                nFeConsulta2BA29.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                                xmlret = nFeConsulta2BA29.nfeConsultaNF2(xmlret);

                                                if (xmlret == null)
                                                {
                                                    throw GenerateSOAPException(nFeConsulta2BA29.ToString(), strXMLUFCode, false);
                                                }
                                            }
                                        }
                                        else if (strXMLUFCode == "41" && strXmlVersion.StartsWith("3."))//ESTADOS QUE USAM NFE-SEFAZ PROPRIA PR
                                        {
                                            nFeConsulta3PR41 = new WSNFeConsulta3PR41.NfeConsulta3();
                                            nFeConsulta3PR41.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeConsulta3PR41.Url = ServiceEndPoint.Trim();
                                            nFeConsulta3PR41.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeConsulta3PR41.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeConsulta3PR41.Timeout;
                                            nFeConsulta3PR41.nfeCabecMsgValue = new WSNFeConsulta3PR41.nfeCabecMsg();
                                            nFeConsulta3PR41.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            nFeConsulta3PR41.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            xmlret = nFeConsulta3PR41.nfeConsultaNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeConsulta3PR41.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else
                                        {
                                            // 3.10 consulta for UF codes other than 29 and 41 uses
                                            // the version-2 proxy with a header.
                                            NfeCons = new WSNfeConsulta2.NfeConsulta2();
                                            NfeCons.SoapVersion = SoapProtocolVersion.Soap12;
                                            NfeCons.Url = ServiceEndPoint.Trim();
                                            NfeCons.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                NfeCons.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = NfeCons.Timeout;
                                            NfeCons.nfeCabecMsgValue = new WSNfeConsulta2.nfeCabecMsg();
                                            NfeCons.nfeCabecMsgValue.cUF = strXMLUFCode;
                                            NfeCons.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                            // Operation nfeConsultaNF2 on the version-2 consulta
                                            // proxy.
                                            xmlret = NfeCons.nfeConsultaNF2(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(NfeCons.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                    }
                                }
                                //NFeCancelamento===================================
                                else if (ServiceName.Trim().ToLower() == "NfeCancelamento".ToLower())
                                {
                                    // Cancellation is refused before any proxy is built. The
                                    // bypass fault carries the caller's trimmed name, in its
                                    // original case, and ends as code 14 in the SoapException
                                    // handler.
                                    throw GenerateSOAPException(string.Format(SERVICES_REVOKED, ServiceName.Trim()), strXMLUFCode, true);
                                }
                                //Recepção de Eventos==========                
                                else if (ServiceName.Trim().ToLower() == "RecepcaoEvento".ToLower())
                                {
                                    // versao 4.00                    
                                    if (strXmlVersion == "4.00")
                                    {
                                        // Events use exact equality with "4.00", unlike the "!=
                                        // 3.10" tests elsewhere, so any other version text goes to
                                        // the header-based RecepcaoEvento proxy below. In this
                                        // branch "00" picks the generic 4.00 event proxy, and
                                        // unlisted codes fall back to the SVRS proxy.
                                        if (strXMLUFCode == "29")
                                        {
                                            nFeRecepcaoEvento4BA = new Web_References.WSNFeRecepcaoEvento4BA.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4BA.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4BA.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4BA.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4BA.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4BA.Timeout;
                                            // The BA and PR event proxies, and the generic one,
                                            // use the operation nfeRecepcaoEventoNF. MG31, RS43,
                                            // GO, SVAN and SVRS use nfeRecepcaoEvento.
                                            xmlret = nFeRecepcaoEvento4BA.nfeRecepcaoEventoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4BA.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "31")
                                        {
                                            nFeRecepcaoEvento4MG31 = new WSNFeRecepcaoEvento4MG31.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4MG31.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4MG31.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4MG31.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4MG31.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4MG31.Timeout;
                                            // MG31 event reception for UF code "31".
                                            xmlret = nFeRecepcaoEvento4MG31.nfeRecepcaoEvento(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4MG31.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "43")
                                        {
                                            nFeRecepcaoEvento4RS43 = new WSNFeRecepcaoEvento4RS43.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4RS43.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4RS43.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4RS43.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4RS43.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4RS43.Timeout;
                                            xmlret = nFeRecepcaoEvento4RS43.nfeRecepcaoEvento(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4RS43.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "52")
                                        {
                                            nFeRecepcaoEvento4GO = new Web_References.WSNFeRecepcaoEvento4GO.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4GO.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4GO.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4GO.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4GO.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4GO.Timeout;
                                            xmlret = nFeRecepcaoEvento4GO.nfeRecepcaoEvento(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4GO.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "21")
                                        {
                                            nFeRecepcaoEvento4SVAN = new WSNFeRecepcaoEvento4SVAN.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4SVAN.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4SVAN.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4SVAN.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4SVAN.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4SVAN.Timeout;
                                            xmlret = nFeRecepcaoEvento4SVAN.nfeRecepcaoEvento(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4SVAN.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "41")
                                        {
                                            // UF code "41" uses the PR 4.00 event proxy. The PR41
                                            // 3.10 event proxy is declared and disposed but is not
                                            // built on this path.
                                            nFeRecepcaoEvento4PR = new Web_References.WSNFeRecepcaoEvento4PR.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4PR.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4PR.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4PR.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4PR.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4PR.Timeout;
                                            xmlret = nFeRecepcaoEvento4PR.nfeRecepcaoEventoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4PR.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else if (strXMLUFCode == "00")
                                        {
                                            // Only an explicit "00" UF code reaches the generic
                                            // event proxy. An empty code goes to the SVRS
                                            // fallback.
                                            nFeRecepcaoEvento4 = new Web_References.WSNFeRecepcaoEvento4.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();

                                            WSTimeout = nFeRecepcaoEvento4.Timeout;
                                            xmlret = nFeRecepcaoEvento4.nfeRecepcaoEventoNF(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4.ToString(), strXMLUFCode, false);
                                            }
                                        }
                                        else //RS e todos os estados que nao possuem NFe-SEFAZ proprio.. sao atendidos pelo (RecepcaoEvento4 do RS).
                                        {
                                            // Fallback for every other UF code, including
                                            // "43"-like codes only when not matched above and an
                                            // empty code.
                                            nFeRecepcaoEvento4SVRS = new Web_References.WSNFeRecepcaoEvento4SVRS.NFeRecepcaoEvento4();
                                            nFeRecepcaoEvento4SVRS.SoapVersion = SoapProtocolVersion.Soap12;
                                            nFeRecepcaoEvento4SVRS.Url = ServiceEndPoint.Trim();
                                            nFeRecepcaoEvento4SVRS.ClientCertificates.Add(clientCertificate);
                                            responseXmlInitialized = true;

                                            if (proxy != null)
                                            {
                                                nFeRecepcaoEvento4SVRS.Proxy = proxy;
                                            }
                                            strServiceHostWebSite = ServiceEndPoint.Trim();
                                            WSTimeout = nFeRecepcaoEvento4SVRS.Timeout;
                                            xmlret = nFeRecepcaoEvento4SVRS.nfeRecepcaoEvento(xmlret);

                                            if (xmlret == null)
                                            {
                                                throw GenerateSOAPException(nFeRecepcaoEvento4SVRS.ToString(), strXMLUFCode, false);
                                            }
                                        }

                                    }
                                    // versao 3.10
                                    else
                                    {
                                        // Event versions other than "4.00" use this single proxy
                                        // for all UF codes, with a header object.
                                        recepcaoEvento = new WSRecepcaoEvento.RecepcaoEvento();
                                        recepcaoEvento.SoapVersion = SoapProtocolVersion.Soap12;
                                        recepcaoEvento.Url = ServiceEndPoint.Trim();
                                        recepcaoEvento.ClientCertificates.Add(clientCertificate);
                                        responseXmlInitialized = true;

                                        if (proxy != null)
                                        {
                                            recepcaoEvento.Proxy = proxy;
                                        }
                                        strServiceHostWebSite = ServiceEndPoint.Trim();
                                        WSTimeout = recepcaoEvento.Timeout;
                                        // The header object carries the untrimmed cUF and
                                        // versaoDados from the header file.
                                        recepcaoEvento.nfeCabecMsgValue = new WSRecepcaoEvento.nfeCabecMsg();
                                        recepcaoEvento.nfeCabecMsgValue.cUF = strXMLUFCode;
                                        recepcaoEvento.nfeCabecMsgValue.versaoDados = strXmlVersion;
                                        xmlret = recepcaoEvento.nfeRecepcaoEvento(xmlret);

                                        if (xmlret == null)
                                        {
                                            throw GenerateSOAPException(recepcaoEvento.ToString(), strXMLUFCode, false);
                                        }
                                    }
                                }
                                //NFeDistribuicaoDFe================================
                                else if (ServiceName.Trim().ToLower() == "NFeDistribuicaoDFe".ToLower())
                                {
                                    // NFe distribution: one proxy for all versions and UF codes,
                                    // with no header object. cUF is still required because the
                                    // name does not start with "dpec", and it appears only in a
                                    // null-reply fault.
                                    nfeDistDFe = new PrinoRa.NFeDistribuicaoDFe.NFeDistribuicaoDFe();
                                    nfeDistDFe.SoapVersion = SoapProtocolVersion.Soap12;
                                    nfeDistDFe.Url = ServiceEndPoint.Trim();
                                    nfeDistDFe.ClientCertificates.Add(clientCertificate);
                                    responseXmlInitialized = true;

                                    if (proxy != null)
                                    {
                                        nfeDistDFe.Proxy = proxy;
                                    }
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    WSTimeout = nfeDistDFe.Timeout;
                                    // Operation nfeDistDFeInteresse receives the source root
                                    // element unchanged.
                                    xmlret = nfeDistDFe.nfeDistDFeInteresse(xmlret);

                                    if (xmlret == null)
                                    {
                                        throw GenerateSOAPException(nfeDistDFe.ToString(), strXMLUFCode, false);
                                    }
                                }
                                //CTeDitribuicaoDFe=================================
                                else if (ServiceName.Trim().ToLower() == "CTeDistribuicaoDFe".ToLower())
                                {
                                    // CTe distribution follows the same shape as NFe distribution,
                                    // with its own proxy class.
                                    cteDistDFe = new Web_References.CTeDistribuicaoDFe.CTeDistribuicaoDFe();
                                    cteDistDFe.SoapVersion = SoapProtocolVersion.Soap12;
                                    cteDistDFe.Url = ServiceEndPoint.Trim();
                                    cteDistDFe.ClientCertificates.Add(clientCertificate);
                                    responseXmlInitialized = true;

                                    if (proxy != null)
                                    {
                                        cteDistDFe.Proxy = proxy;
                                    }
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    WSTimeout = cteDistDFe.Timeout;
                                    // Operation cteDistDFeInteresse.
                                    xmlret = cteDistDFe.cteDistDFeInteresse(xmlret);

                                    if (xmlret == null)
                                    {
                                        throw GenerateSOAPException(cteDistDFe.ToString(), strXMLUFCode, false);
                                    }
                                }
                                //DPecRecepcao======================================
                                else if (ServiceName.Trim().ToLower() == "DPecRecepcao".ToLower())
                                {
                                    // DPec reception: the header object has only versaoDados,
                                    // since these calls may come without cUF.
                                    dpecReceb = new WSDPecRecepcao.SCERecepcaoRFB();
                                    dpecReceb.SoapVersion = SoapProtocolVersion.Soap12;
                                    dpecReceb.Url = ServiceEndPoint.Trim();
                                    dpecReceb.ClientCertificates.Add(clientCertificate);
                                    responseXmlInitialized = true;

                                    if (proxy != null)
                                    {
                                        dpecReceb.Proxy = proxy;
                                    }
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    WSTimeout = dpecReceb.Timeout;
                                    // No cUF is set here even when the header file provides one.
                                    dpecReceb.sceCabecMsgValue = new WSDPecRecepcao.sceCabecMsg();
                                    dpecReceb.sceCabecMsgValue.versaoDados = strXmlVersion;
                                    xmlret = dpecReceb.sceRecepcaoDPEC(xmlret);

                                    if (xmlret == null)
                                    {
                                        // A null DPec reply reports the fixed code "00" in the
                                        // fault actor rather than the header's UF.
                                        throw GenerateSOAPException(dpecReceb.ToString(), "00", false);
                                    }
                                }
                                //DPecConsulta======================================
                                else if (ServiceName.Trim().ToLower() == "DPecConsulta".ToLower())
                                {
                                    // DPec query: same shape as DPec reception, using the
                                    // SCEConsultaRFB proxy.
                                    dpecCons = new WSDPecConsulta.SCEConsultaRFB();
                                    dpecCons.SoapVersion = SoapProtocolVersion.Soap12;
                                    dpecCons.Url = ServiceEndPoint.Trim();
                                    dpecCons.ClientCertificates.Add(clientCertificate);
                                    responseXmlInitialized = true;

                                    if (proxy != null)
                                    {
                                        dpecCons.Proxy = proxy;
                                    }
                                    strServiceHostWebSite = ServiceEndPoint.Trim();
                                    WSTimeout = dpecCons.Timeout;
                                    dpecCons.sceCabecMsgValue = new WSDPecConsulta.sceCabecMsg();
                                    dpecCons.sceCabecMsgValue.versaoDados = strXmlVersion;
                                    xmlret = dpecCons.sceConsultaDPEC(xmlret);

                                    if (xmlret == null)
                                    {
                                        // As with reception, the fault actor becomes "UF_00".
                                        throw GenerateSOAPException(dpecCons.ToString(), "00", false);
                                    }
                                }
                            }
                            // When the flag is set, every branch above either returned a node or
                            // threw, so xmlret is the reply here.
                            if (responseXmlInitialized)
                            {
                                // Prefixes the declaration to the reply's OuterXml. The result is
                                // never empty when the flag is set.
                                strXMLHeader = string.Format(WS_RESPONSE_FULL_XML, xmlret.OuterXml);
                            }
                            #endregion calldispatch
                            // No branch matched the service name, so no proxy was built and no
                            // request was sent.
                            if (!responseXmlInitialized)
                            {
                                //Service name not recognized
                                ReturnCode = 13;
                                // Code 13 quotes the trimmed name as the caller gave it.
                                ReturnText = string.Format("Service name [{0}] isn't a valid (recognized) name", ServiceName.Trim());
                            }
                            else
                            {
                                if (strXMLHeader.Trim() != string.Empty)
                                {
                                    // The reply is parsed again so the whitespace option can be
                                    // applied before it is written to disk.
                                    tempXMLDoc = new XmlDocument();
                                    // Whitespace is kept unless the option is "NO" in any case
                                    // after trimming. For example, "no" drops it, while "" or
                                    // "YES" keep it.
                                    tempXMLDoc.PreserveWhitespace = (PreserveWhiteSpaces.Trim().ToUpper() != "NO");
                                    // LoadXml on the trimmed text, which starts with the
                                    // declaration built above.
                                    tempXMLDoc.LoadXml(strXMLHeader.Trim());

                                    // Output sits beside the source with a fixed suffix. For
                                    // example, "lote.xml" gives "lote.xml.response.xml", and an
                                    // existing file of that name is overwritten.
                                    strRetorno = XMLSourceFile.Trim() + ".response.xml";
                                    // UTF8Encoding(false) writes no byte-order mark, in line with
                                    // the declaration's utf-8.
                                    tXtr = new XmlTextWriter(strRetorno, new System.Text.UTF8Encoding(false));
                                    // The finally closes the file even if WriteTo throws. That
                                    // exception then reaches the general handler as code 2.
                                    try
                                    {
                                        tempXMLDoc.WriteTo(tXtr);
                                    }
                                    finally
                                    {
                                        // Closing flushes the writer. The existence test below
                                        // comes after this point.
                                        tXtr.Close();
                                    }

                                    // Success is judged by the file existing after the write: yes
                                    // gives code 0 with the path returned, and no gives code 9.
                                    if (File.Exists(strRetorno))
                                    {
                                        // Success clears ReturnText, so callers can treat code 0
                                        // together with an empty text as the normal outcome.
                                        ReturnCode = 0;
                                        ReturnText = string.Empty;
                                        // The returned path is the response file, which callers
                                        // read to get the SEFAZ reply.
                                        XMLOutput = strRetorno;

                                        // The expiry text was set as soon as the certificate was
                                        // accepted, so the sidecar file is written on successful
                                        // calls.
                                        if (!string.IsNullOrEmpty(tmp_cert_expiry_date))
                                        {
                                            // Sidecar named after the response file, for example
                                            // "lote.xml.response.xml.certExpirDate". If this write
                                            // throws, the general handler resets XMLOutput and
                                            // reports code 2 even though the response file exists.
                                            System.IO.File.WriteAllText(XMLOutput + ".certExpirDate", tmp_cert_expiry_date);
                                        }
                                    }
                                    else
                                    {
                                        // Code 9 quotes the full output path so the caller can
                                        // check folder rights.
                                        ReturnCode = 9;
                                        ReturnText = string.Format("Response XML file [{0}] write error, or you don't have sufficient rights on it", strRetorno);
                                    }
                                }
                                else
                                {
                                    XMLOutput = string.Empty;
                                    ReturnCode = 14;
                                    string httpDebugMessageInfo_ENDPOINT = strServiceHostWebSite != string.Empty ? strServiceHostWebSite : "(unknown)";
                                    string httpDebugMessageInfo_PROXY_URL = proxy.Address == null? "(none)" : proxy.Address.ToString();
                                    string httpDebugMessageInfo_CREDENTIALS_USER = ((NetworkCredential)proxy.Credentials).UserName == null? "(none)" : ((NetworkCredential)proxy.Credentials).UserName;
                                    string httpDebugMessageInfo_CREDENTIALS_PASSWORD = ((NetworkCredential)proxy.Credentials).Password == null? "(none)" : "(hidden)";
                                    string httpDebugMessageInfo = proxy == null ?
                                        "(system default credentials)" :
                                        "(addr = " + httpDebugMessageInfo_PROXY_URL + ", user = " + httpDebugMessageInfo_CREDENTIALS_USER + ", password = " + httpDebugMessageInfo_CREDENTIALS_PASSWORD;
                                    ReturnText = string.Format("invalid response from webService: site= {0}, proxy= {1}", httpDebugMessageInfo_ENDPOINT, httpDebugMessageInfo);
                                }
                            }//fim WSCall Invocation with engaged certificate foud
                        }
                    }

                }
            }
            catch (WebException ex)
            {
                // Network-level failures (DNS, connection, TLS, timeout) end here. Nothing is
                // returned and the code is 14.
                XMLOutput = string.Empty;
                // Code 14 is shared with SOAP faults. ReturnText separates the two by its "*SOAP
                // FAULT*" marker.
                ReturnCode = 14;
                // WSTimeout is in milliseconds and integer-divided, so a Timeout of 100000 ms
                // shows as 100. It shows 0 if the failure happened before a proxy was configured.
                ReturnText = string.Format("WebFail: (Internet Access Failed), code = {0}, message = {1}, timeOut settings = {2}seg",
                                ex.Status,
                                ex.Message + (strServiceHostWebSite != string.Empty ? " (site addr: " + strServiceHostWebSite + ")" : string.Empty),
                                (WSTimeout / 1000));
            }
            catch (SoapException ex)
            {
                // Server faults and the faults built by GenerateSOAPException both end here with
                // code 14.
                XMLOutput = string.Empty;
                ReturnCode = 14;
                // Code.ToString prints "namespace:name", which makes the generated faults show
                // "InvokeFailed:<proxy>" or "InvokeBypassed:<text>".
                System.Xml.XmlQualifiedName faultCodeLocation = ex.Code;
                // The reason path starts with "actor/code". A null actor or code leaves an empty
                // segment, so the separators stay in place.
                string faultFilterReasonCode = ((ex.Actor != null) ? ex.Actor.ToString() : string.Empty) + "/" + ((faultCodeLocation != null) ? faultCodeLocation.ToString() : string.Empty);
                // Walks the nested SubCode chain and appends one "/segment" per level. The
                // generated faults have a single level, for example ".../Response:NULL".
                for (SoapFaultSubCode fsubcode = ex.SubCode; fsubcode != null; fsubcode = fsubcode.SubCode)
                {
                    System.Xml.XmlQualifiedName faultSubCodeLocation = fsubcode.Code;
                    // A subcode without a Code still adds "/", so the depth of the chain stays
                    // visible in the text.
                    faultFilterReasonCode += "/" + ((faultSubCodeLocation != null) ? faultSubCodeLocation.ToString() : string.Empty);
                }
                // The fault's Detail XML is included when present, followed by the site address
                // when one was recorded.
                ReturnText = string.Format("WebFail: (Internet Access Failed) (*SOAP FAULT*) -> {0}, message = {1}, timeOut settings = {2}seg",
                                            faultFilterReasonCode,
                                            ex.Message + (ex.Detail != null ? " (Details=" + ex.Detail.OuterXml + ") " : string.Empty) + (strServiceHostWebSite != string.Empty ? " (site addr: " + strServiceHostWebSite + ")" : string.Empty),
                                            (WSTimeout / 1000));
            }
            catch (Exception ex)
            {
                // Everything else ends here with code 2: missing header tags, XML parse errors,
                // certificate load failures, file write errors.
                XMLOutput = string.Empty;
                ReturnCode = 2;
                // The message text is built by ExceptionAnalyzer from a fixed context label and
                // the caught exception.
                ReturnText = ExceptionAnalyzer.MsgBuilder("(WebService Call)", ex);
            }
            #endregion WebService Call

            #region Ws Disposal

            // Disposal runs after the handlers rather than in a finally block. Because the last
            // handler catches Exception, it is reached whenever the handlers complete.
            if (legacyWSCallDenied)
            {
                DisposeWS(ref cad);
                DisposeWS(ref nfeCancelamento);
                DisposeWS(ref nfeInutilizacao);
                DisposeWS(ref nfeConsulta);
                DisposeWS(ref nfeRecepcao);
                DisposeWS(ref nfeRetRecepcao);
                DisposeWS(ref nfeStatusServico);
            }
            else if (newWSCallDenied)
            {
                // Every proxy local is passed in. Only the one built by the matched branch is
                // non-null, and DisposeWS skips the rest.
                DisposeWS(ref NfeCancel);
                DisposeWS(ref NfeInut);
                DisposeWS(ref NfeCons);
                DisposeWS(ref NfeRec);
                DisposeWS(ref NfeRetRec);
                DisposeWS(ref NfeStatus);
                DisposeWS(ref dpecCons);
                DisposeWS(ref dpecReceb);
                DisposeWS(ref recepcaoEvento);
                DisposeWS(ref nfeDistDFe);
                DisposeWS(ref cteDistDFe);

                // 3.10 authorization proxies, followed below by the PR41, BA29 and 4.00 families
                // in the order they were declared.
                DisposeWS(ref nFeAutorizacao);
                DisposeWS(ref nFeRetAutorizacao);

                DisposeWS(ref nFeAutorizacao3PR41);
                DisposeWS(ref nFeConsulta3PR41);
                DisposeWS(ref nFeInutilizacao3PR41);
                DisposeWS(ref nFeRecepcaoEvento3PR41);
                DisposeWS(ref nFeRetAutorizacao3PR41);
                DisposeWS(ref nFeStatusServico3PR41);
                
                DisposeWS(ref nFeConsultaBA29);
                DisposeWS(ref nFeConsulta2BA29);
                DisposeWS(ref nFeInutilizacaoBA29);
                DisposeWS(ref nFeAutorizacao4);
                DisposeWS(ref nFeConsulta4);
                DisposeWS(ref nFeInutilizacao4);
                DisposeWS(ref nFeRetAutorizacao4);
                DisposeWS(ref nFeStatusServico4);
                
                DisposeWS(ref nFeRecepcaoEvento4);

                DisposeWS(ref nFeAutorizacao4RS43);
                DisposeWS(ref nFeConsulta4RS43);
                DisposeWS(ref nFeInutilizacao4RS43);
                DisposeWS(ref nFeRetAutorizacao4RS43);
                DisposeWS(ref nFeStatusServico4RS43);
                DisposeWS(ref nFeRecepcaoEvento4RS43);
                
                DisposeWS(ref nFeAutorizacao4BA);
                DisposeWS(ref nFeConsulta4BA);
                DisposeWS(ref nFeInutilizacao4BA);
                DisposeWS(ref nFeRetAutorizacao4BA);
                DisposeWS(ref nFeStatusServico4BA);
                DisposeWS(ref nFeRecepcaoEvento4BA);

                DisposeWS(ref nFeAutorizacao4GO);
                DisposeWS(ref nFeConsulta4GO);
                DisposeWS(ref nFeInutilizacao4GO);
                DisposeWS(ref nFeRetAutorizacao4GO);
                DisposeWS(ref nFeStatusServico4GO);
                DisposeWS(ref nFeRecepcaoEvento4GO);
                
                DisposeWS(ref nFeAutorizacao4MG31);
                DisposeWS(ref nFeConsulta4MG31);
                DisposeWS(ref nFeInutilizacao4MG31);
                DisposeWS(ref nFeRetAutorizacao4MG31);
                DisposeWS(ref nFeStatusServico4MG31);
                DisposeWS(ref nFeRecepcaoEvento4MG31);

                DisposeWS(ref nFeRecepcaoEvento4PR);

                DisposeWS(ref nFeAutorizacao4SVAN);
                DisposeWS(ref nFeRetAutorizacao4SVAN);
                DisposeWS(ref nFeInutilizacao4SVAN);
                DisposeWS(ref nFeConsulta4SVAN);
                DisposeWS(ref nFeRecepcaoEvento4SVAN);
                DisposeWS(ref nFeStatusServico4SVAN);

                DisposeWS(ref nFeRecepcaoEvento4SVRS);
            }

            #endregion Ws Disposal

            // The response file path on success, otherwise an empty string. ReturnCode and
            // ReturnText hold the detail.
            return XMLOutput;
        }
        #endregion WSInvocation
    }
}
