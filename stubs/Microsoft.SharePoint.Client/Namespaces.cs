// Stand-in for SharePoint CSOM (Microsoft.SharePoint.Client): the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace Microsoft.SharePoint.Client { internal static class NamespaceDeclaration { } }
namespace Microsoft.SharePoint.Client.Taxonomy { internal static class NamespaceDeclaration { } }
