/*
 * Removes XML namespaces in place: StripNamespace renames the root and every descendant to its
 * local name and rebuilds each element's attributes without namespaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace navonline.core.Extensions
{
    public static class XmlExtensions
    {
        public static void StripNamespace(this XDocument document)
        {
            if (document.Root == null) return;
            foreach (var descendant in document.Root.DescendantsAndSelf())
            {
                descendant.Name = descendant.Name.LocalName;
                descendant.ReplaceAttributes(GetAttributesWithoutNamespace(descendant));
            }
        }

        private static IEnumerable<XAttribute> GetAttributesWithoutNamespace(XElement xElement)
        {
            // Namespace declarations (xmlns attributes) are dropped; other attributes keep their
            // value under their local name.
            return from x in xElement.Attributes()
                   where !x.IsNamespaceDeclaration
                   select new XAttribute(x.Name.LocalName, x.Value);
        }
    }
}
