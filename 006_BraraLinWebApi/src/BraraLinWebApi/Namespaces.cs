// Namespaces GenericMediaController imports; none of their types is used yet.
namespace IAMS.Middlewares.UserMgt.Interfaces { }
namespace BraraLinWebApi.Services { }
namespace BraraLinWebApi.Filters { }
namespace BraraLinCommonFiles.Models.Response { }
