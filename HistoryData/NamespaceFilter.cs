/*
 * Rejects items whose exact namespace is in a fixed deselected collection or in a temporary one
 * that setDeselectedNamespaces installs and resetZoom clears. A sub-namespace of a deselected
 * namespace is rejected only if it is listed itself.
 */
namespace HistoryData {

    public class NamespaceFilter : Filter {
        private NamespaceCollection deselectedNamespaces;
        private NamespaceCollection tempDeselectedNamespaces;

        public NamespaceFilter(NamespaceCollection nsc) {
            deselectedNamespaces = nsc;
            tempDeselectedNamespaces = null;
        }

        public override bool itemIsOK(Item i) {
            if (tempDeselectedNamespaces != null && tempDeselectedNamespaces.Contains(i.Namespace)) {
                return false;
            }
            return !deselectedNamespaces.Contains(i.Namespace);
        }

        public override void setDeselectedNamespaces(NamespaceCollection nsc) {
            tempDeselectedNamespaces = nsc;
        }

        public override string resetZoom(string msg) {
            tempDeselectedNamespaces = null;
            return msg;
        }

        /// <summary>
        /// The copy shares both collections with this filter.
        /// </summary>
        public override Filter copy() {
            NamespaceFilter f = new NamespaceFilter(deselectedNamespaces);
            f.tempDeselectedNamespaces = tempDeselectedNamespaces;
            return f;
        }
    }
}
