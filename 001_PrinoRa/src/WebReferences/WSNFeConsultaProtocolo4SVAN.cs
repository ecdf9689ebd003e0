#pragma warning disable 1591

namespace PrinoRa.WSNFeConsultaProtocolo4SVAN
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// WSNfeConsulta4.NFeConsultaProtocolo4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NFeConsultaProtocolo4 : PrinoRa.WSNfeConsulta4.NFeConsultaProtocolo4
    {
    }
}
#pragma warning restore 1591
