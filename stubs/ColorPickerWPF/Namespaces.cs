// Stand-in for ColorPickerWPF: the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace ColorPickerWPF { internal static class NamespaceDeclaration { } }
