#pragma warning disable 1591

namespace PrinoRa.Web_References.WSNFeRecepcaoEvento4GO
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// Web_References.WSNFeRecepcaoEvento4SVRS.NFeRecepcaoEvento4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NFeRecepcaoEvento4 : PrinoRa.Web_References.WSNFeRecepcaoEvento4SVRS.NFeRecepcaoEvento4
    {
    }
}
#pragma warning restore 1591
