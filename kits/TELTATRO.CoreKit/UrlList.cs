/*
 * A plain list of Url values, empty or filled from another sequence.
 */
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    public class UrlList : List<Url>
    {
        public UrlList()
        {
        }

        public UrlList(IEnumerable<Url> collection)
            : base(collection)
        {
        }
    }
}
