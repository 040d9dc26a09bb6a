// Stand-in for WinProps: the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace WinProps { internal static class NamespaceDeclaration { } }
namespace winProps { internal static class NamespaceDeclaration { } }
