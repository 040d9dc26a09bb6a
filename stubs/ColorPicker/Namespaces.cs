// Stand-in for the ColorPicker control library: the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace ColorPicker { internal static class NamespaceDeclaration { } }
