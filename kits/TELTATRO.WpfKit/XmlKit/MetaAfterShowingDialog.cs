using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// What the meta properties page hands back on OK: each file's root element with its changed meta tag values,
    /// for the caller to apply (MetaTagBundle.UpdateIfNeeded).
    /// </summary>
    public class MetaAfterShowingDialog
    {
        private readonly List<Tuple<IUrl, XmlElement>> _containers;

        public MetaAfterShowingDialog(List<Tuple<IUrl, XmlElement>> xmlContainers)
        {
            _containers = xmlContainers;
        }

        /// <summary>
        /// The changed root element of the file <paramref name="url"/>.
        /// </summary>
        public bool TryGetValue(IUrl url, out XmlElement root)
        {
            root = _containers.FirstOrDefault(x => x.Item1.EqualsPlainNoCase(url))?.Item2;
            return root != null;
        }
    }
}
