// Stand-in for ImageProcessor: the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace ImageProcessor { internal static class NamespaceDeclaration { } }
namespace ImageProcessor.Imaging { internal static class NamespaceDeclaration { } }
namespace ImageProcessor.Resources { internal static class NamespaceDeclaration { } }
