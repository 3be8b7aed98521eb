// Stand-in for the SecureBlackbox library (commercial, not served), written from its callers in EasySign.
// EasySign imports these namespaces but uses nothing from them; an internal type makes each exist.
namespace SBXMLSec { internal static class NamespaceAnchor { } }
namespace SBMIME { internal static class NamespaceAnchor { } }
namespace SBSMIMECommon { internal static class NamespaceAnchor { } }
namespace SBCMSSM { internal static class NamespaceAnchor { } }
namespace SBBaseClasses { internal static class NamespaceAnchor { } }
