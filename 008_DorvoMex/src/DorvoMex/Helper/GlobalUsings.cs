// The controllers name the thumbnail provider without its namespace.
global using WindowsThumbnailProvider = DorvoMex.Helper.WindowsThumbnailProvider;
global using ThumbnailOptions = DorvoMex.Helper.ThumbnailOptions;
