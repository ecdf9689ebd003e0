#pragma warning disable 1591

namespace PrinoRa.WSNFeStatusServico4RS43
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// WSNfeStatusServico4.NFeStatusServico4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NfeStatusServico4 : PrinoRa.WSNfeStatusServico4.NFeStatusServico4
    {
    }
}
#pragma warning restore 1591
