#pragma warning disable 1591

namespace PrinoRa.WSNFeInutilizacao4SVAN
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// WSNfeInutilizacao4.NFeInutilizacao4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NFeInutilizacao4 : PrinoRa.WSNfeInutilizacao4.NFeInutilizacao4
    {
    }
}
#pragma warning restore 1591
