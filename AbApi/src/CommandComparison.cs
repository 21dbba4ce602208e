/*
 * Compares XML elements by an integer "order" attribute, so sorting a list of elements with it
 * puts them in ascending order. The generic parameter T plays no part in the comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AbApi
{
    public class CommandComparison<T> : IComparer<XElement>
    {
        public int Compare(XElement x, XElement y)
        {
            int? a = null;
            int? b = null;
            if (x.HasAttributes)
            {
                if (x.Attribute("order") != null)
                {
                    if (!string.IsNullOrWhiteSpace(x.Attribute("order").Value))
                    {
                        int order;
                        if (int.TryParse(x.Attribute("order").Value, out order))
                        {
                            a = order;
                        }
                    }
                }
            }
            if (y.HasAttributes)
            {
                if (y.Attribute("order") != null)
                {
                    if (!string.IsNullOrWhiteSpace(y.Attribute("order").Value))
                    {

                        int order;
                        if (int.TryParse(y.Attribute("order").Value, out order))
                        {
                            b = order;
                        }
                    }
                }
            }
            // A missing attribute, a blank value or a value that is not an integer counts as 0.
            // For example, x order="5" against y with no attribute gives 5 - 0 = 5, so x sorts
            // after y, while order="-1" sorts before unmarked elements.
            return (a ?? 0) - (b ?? 0);
        }
    }
}
