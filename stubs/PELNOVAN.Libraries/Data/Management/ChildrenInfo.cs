// Stand-in for PELNOVAN.Data.Management (NDM, another PELNOVAN library, not available here): the children of an NDM object.
using System.Xml.Linq;

namespace PELNOVAN.Data.Management.ChildrenInfo
{
    public class Info
    {
        public Info(IReadOnlyList<Guid> children) => Children = children;

        public IReadOnlyList<Guid> Children { get; }

        public static string? GetChildrenInfoXml(Info? info) =>
            info == null ? null : new XElement("Children", info.Children.Select(child => new XElement("Child", child))).ToString();
    }
}
