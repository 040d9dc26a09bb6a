// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the QuaviZo files import these namespaces and call nothing in them;
// each is declared by one internal type so that the imports resolve.
namespace System.Data.SqlServerCe { internal static class NamespaceDeclaration { } }
