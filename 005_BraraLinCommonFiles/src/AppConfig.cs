/*
 * Exposes one shared, replaceable configuration object, initialized to a new instance.
 */
using QuaviZo.sources;

public static class AppConfig
{
    public static QuaviZo.sources.configuration Configuration { get; set; } = new QuaviZo.sources.configuration();
}
