// The controllers name the thumbnail provider without its namespace.
global using WindowsThumbnailProvider = DorvoMex.Helper.WindowsThumbnailProvider;
global using ThumbnailOptions = DorvoMex.Helper.ThumbnailOptions;
// The two names of the command parameters (genericCommand's TVTAwesomiumParams reaches handlers
// declared with TELREVEXAwesomiumParams) are one class here.
global using TELREVEXAwesomiumParams = QuaviZo.sources.TVTAwesomiumParams;
// genericCommand names the engine class by its short name (TVT.MEDIAITEM_DIRECTORY, TVT.MEDIAITEM_TYPE).
global using TVT = QuaviZo.sources.masterTVTClass;
