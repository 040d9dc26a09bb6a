// Stand-in for LinqToTwitter: the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace LinqToTwitter { internal static class NamespaceDeclaration { } }
