/*
 * Integration tests that drive the shared host through one HttpClient and through its service
 * container. Legacy and Legacy1 post numbered commands to /genericMethod and /genericMethod1 and
 * read the JSON answer. The other tests cover token checks, download path rules, Swagger output,
 * HTML sanitizing, the RSS services against a LocalServer serving the Feed constant, and metadata
 * migration on files under Api.Root. Api.Shared and Client are static, so every test talks to the
 * same host, and files written by one test remain on disk for the others.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using BraraLinCommonFiles.Datas.Common.Security.Content;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Models.RSS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using QuaviZo.sources;

namespace BraraLinWebApi.Tests;

public class ApiTests
{
    private static readonly Api Api = Api.Shared;
    private static readonly HttpClient Client = Api.CreateClient();
    /// <summary>
    /// IncludeFields makes System.Text.Json map public fields as well as properties in request and
    /// response bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// Holds two items: "Old", dated in GMT, and "New", dated with a +0200 offset. New's
    /// description contains escaped bold markup and an escaped script tag for the sanitizing
    /// checks.
    /// </summary>
    private const string Feed = """
        <?xml version="1.0" encoding="UTF-8"?>
        <rss version="2.0"><channel><title>Local</title><link>http://127.0.0.1/</link><description>d</description>
        <item><title>Old</title><link>http://127.0.0.1/1</link><description>first</description><pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate></item>
        <item><title>New</title><link>http://127.0.0.1/2</link><description>&lt;b&gt;bold&lt;/b&gt;&lt;script&gt;alert(1)&lt;/script&gt;</description><pubDate>Wed, 11 Jun 2003 09:30:00 +0200</pubDate></item>
        </channel></rss>
        """;

    /// <summary>
    /// Sends every argument in the query string with an empty body and escapes s1 and s2.
    /// EnsureSuccessStatusCode makes any non-2xx status fail before the body is read.
    /// </summary>
    private static async Task<BraraLinResponse> Legacy(int com, int val1 = 0, int val2 = 0, string s1 = "", string s2 = "")
    {
        var response = await Client.PostAsync($"/genericMethod?com={com}&val1={val1}&val2={val2}&s1={Uri.EscapeDataString(s1)}&s2={Uri.EscapeDataString(s2)}", null);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<BraraLinResponse>(Fields))!;
    }

    /// <summary>
    /// Works like Legacy, except that the arguments travel as a JSON body and only com stays in the
    /// query string.
    /// </summary>
    private static async Task<BraraLinResponseByte1> Legacy1(int com, BraraLinResponseByte1 body)
    {
        var response = await Client.PostAsync($"/genericMethod1?com={com}", JsonContent.Create(body, options: Fields));
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<BraraLinResponseByte1>(Fields))!;
    }

    /// <summary>
    /// Checks commands in write/read pairs: 12 then 11 round-trip a text, 19 then 18 a file's
    /// content, and 37 then 38 a value stored under the val1 key. Command 23 returns the file
    /// length, or an error for a missing file. An unknown command answers "Cas non supporté: "
    /// followed by its number.
    /// </summary>
    [Fact]
    public async Task GenericMethod_file_commands_write_and_read_the_server_folders()
    {
        Directory.CreateDirectory(Path.Combine(Api.BraraLinDir, "nv"));
        await Legacy(12, s1: "<jj>1</jj>");
        Assert.Equal("<jj>1</jj>", (await Legacy(11)).res);

        string file = Path.Combine(Api.BraraLinDir, "free", "a.txt");
        await Legacy(19, s1: file, s2: "hello");
        Assert.Equal("hello", (await Legacy(18, s1: file)).res);
        Assert.Equal(new FileInfo(file).Length.ToString(), (await Legacy(23, s1: file)).res);
        Assert.Contains("doesn't exist", (await Legacy(23, s1: file + "x")).error);

        await Legacy(37, val1: 4, s1: "<key/>");
        Assert.Equal("<key/>", (await Legacy(38, val1: 4)).res);
        Assert.Contains("is not present", (await Legacy(38, val1: 5)).error);
        Assert.Contains("TVTDevicesParameters", (await Legacy(25, val2: 9)).res);
        Assert.Equal("Cas non supporté: 13", (await Legacy(13)).error);
    }

    /// <summary>
    /// A path outside BraraLinDir is ignored in both directions: command 19 does not create the
    /// file, and command 18 returns an empty text even after the file exists.
    /// </summary>
    [Fact]
    public async Task GenericMethod_file_commands_keep_to_the_server_folders()
    {
        string file = Path.Combine(Api.Root, "outside", "a.txt");
        await Legacy(19, s1: file, s2: "hello");
        Assert.False(File.Exists(file));
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "hello");
        Assert.Equal("", (await Legacy(18, s1: file)).res);
    }

    /// <summary>
    /// An empty s2 still reaches command 19 without an error, yet no file appears at Api.Root. The
    /// raw call shows that the route also answers under the /BraraLinWebApi prefix and that error
    /// is serialized as null.
    /// </summary>
    [Fact]
    public async Task GenericMethod_empty_strings_reach_the_command_and_paths_answer_under_the_base_too()
    {
        string file = Path.Combine(Api.Root, "empty.txt");
        Assert.Null((await Legacy(19, s1: file, s2: "")).error);
        Assert.False(File.Exists(file));
        var response = await Client.PostAsync("/BraraLinWebApi/genericMethod?com=29&val1=0&val2=0&s1=&s2=", null);
        Assert.Equal("{\"res\":\"1\",\"error\":null}", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Only the plain folder and a.png remain in the listing. The temp and prive2 folders,
    /// thumbs.db, and the names with _temp, .srt and .cos1 are left out.
    /// </summary>
    [Fact]
    public async Task GetDirectoryStructure_lists_a_folder_without_its_system_entries()
    {
        string dir = Path.Combine(Api.MediasDir, "images", "list");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        Directory.CreateDirectory(Path.Combine(dir, "temp"));
        Directory.CreateDirectory(Path.Combine(dir, "prive2"));
        foreach (var name in new[] { "a.png", "thumbs.db", "b_temp.png", "c.srt", "d.cos1" })
            File.WriteAllText(Path.Combine(dir, name), "x");

        var listing = await BraraLinCommonFiles.Datas.Common.Utilities.SerializationUtils.DeserializeObjectAsync<xmlDir>(
            (await Legacy(32, val1: 1, s1: Path.Combine("images", "list"))).res);
        Assert.Equal(new[] { "sub" }, listing!.dirs);
        Assert.Equal(new[] { "a.png" }, listing.files);
        Assert.Equal("", listing.mainHttpURL);
    }

    /// <summary>
    /// Command 32 stores a zipped body and command 31 returns it zipped, so the accented text must
    /// survive both directions. Command 30 lists the videos under the workspace named in s1.
    /// </summary>
    [Fact]
    public async Task GenericMethod1_reads_the_body_fields_and_zips_its_answers()
    {
        await Legacy1(32, new BraraLinResponseByte1 { res = Api.Zip("<booking>é</booking>") });
        var loaded = await Legacy1(31, new BraraLinResponseByte1());
        Assert.Equal("<booking>é</booking>", Api.Unzip(loaded.res));

        Directory.CreateDirectory(Path.Combine(Api.MediasDir, "videos", "ws1", "clips"));
        File.WriteAllText(Path.Combine(Api.MediasDir, "videos", "ws1", "clips", "v.mp4"), "x");
        var listing = Api.Unzip((await Legacy1(30, new BraraLinResponseByte1 { s1 = "ws1" })).res);
        Assert.Contains("v.mp4", listing);

        Assert.Equal("Cas non supporté: 8", (await Legacy1(8, new BraraLinResponseByte1())).error);
    }

    [Fact]
    public async Task Authorize_endpoints_refuse_a_call_without_a_valid_token()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/media/summary")).StatusCode);

        var handler = new JsonWebTokenHandler();
        string Token(string key) => handler.CreateToken(new SecurityTokenDescriptor
        {
            Issuer = "BraraLinWebApi",
            Audience = "BraraLin",
            Subject = new ClaimsIdentity(new[] { new Claim("email", "a@b.c"), new Claim("sub", "1") }),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
        });
        // The forged token has the expected issuer, audience and claims, so only its signature can
        // cause the 401.
        var forged = new HttpRequestMessage(HttpMethod.Get, "/media/file/search?term=x");
        forged.Headers.Authorization = new("Bearer", Token("another-key-of-at-least-thirty-two-bytes"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.SendAsync(forged)).StatusCode);

        // A valid token passes; the media tree then needs SQL Server, which is not here.
        var valid = new HttpRequestMessage(HttpMethod.Get, "/media/file/search?term=x");
        valid.Headers.Authorization = new("Bearer", Token("set-your-own-signing-key-of-32-bytes-or-more"));
        Assert.Equal(HttpStatusCode.InternalServerError, (await Client.SendAsync(valid)).StatusCode);
    }

    [Fact]
    public async Task Download_by_path_refuses_folders_outside_the_allowed_ones()
    {
        // Each path is refused with 400: a prive folder, misc/Databases, and an .exe extension. A
        // statistics call with deviceId 0 gets the same status.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("/Media/download/download/path/prive/a.png")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("/Media/download/download/path/misc/Databases/a.png")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("/Media/download/download/path/images/a.exe")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync("/api/Statistics/saveStatistics?deviceId=0&statistics=x", null)).StatusCode);
    }

    [Fact]
    public async Task Swagger_lists_the_api_through_its_filters()
    {
        // The three routes must appear under paths, and components must hold no schema
        // definitions.
        var doc = JsonDocument.Parse(await Client.GetStringAsync("/swagger/v1/swagger.json")).RootElement;
        var paths = doc.GetProperty("paths").EnumerateObject().Select(p => p.Name).ToList();
        Assert.Contains("/genericMethod", paths);
        Assert.Contains("/media/file/{fileId}/metadata", paths);
        Assert.Contains("/api/Statistics/saveStatistics", paths);
        Assert.False(doc.TryGetProperty("components", out var components) && components.TryGetProperty("schemas", out var schemas) && schemas.EnumerateObject().Any());
    }

    [Fact]
    public async Task Sanitizer_keeps_basic_tags_and_blocks_scripts()
    {
        var sanitizer = Api.Services.GetRequiredService<IContentSanitizer>();
        // The allowed tags are kept, while the script element and the onclick attribute are
        // removed. An iframe makes the HTML invalid with a risk score of 10.
        Assert.Equal("<b>ok</b><p>text</p>", await sanitizer.SanitizeHtmlAsync("<b>ok</b><script>alert(1)</script><p onclick=\"x()\">text</p>"));
        var blocked = await sanitizer.ValidateHtmlAsync("<p>a</p><iframe src=\"http://x\"></iframe>");
        Assert.False(blocked.IsValid);
        Assert.Equal(10, blocked.RiskScore);
        Assert.True((await sanitizer.ValidateHtmlAsync("<p>plain <b>text</b></p>")).IsValid);
    }

    [Fact]
    public async Task Rss_services_download_validate_and_transform_a_local_feed()
    {
        // LocalServer serves three fixed resources over HTTP. The page must be rejected as a feed,
        // and the image must be saved under misc/cache/rss/7 for the id 7 passed to
        // DownloadMediaAsync.
        using var server = new LocalServer(new()
        {
            ["feed.xml"] = ("application/rss+xml", Encoding.UTF8.GetBytes(Feed)),
            ["page.html"] = ("text/html", Encoding.UTF8.GetBytes("<html><body>no feed</body></html>")),
            ["img.png"] = ("image/png", new byte[] { 0x89, 0x50, 0x4E, 0x47 })
        });
        using var scope = Api.Services.CreateScope();
        var orchestrator = scope.ServiceProvider.GetRequiredService<IRssOrchestrator>();
        Assert.True((await orchestrator.ValidateFeedAsync(server.Url + "feed.xml")).IsValid);
        var notFeed = await orchestrator.ValidateFeedAsync(server.Url + "page.html");
        Assert.False(notFeed.IsValid);
        Assert.Contains(notFeed.Errors, e => e.Contains("INVALID_FEED"));

        var download = scope.ServiceProvider.GetRequiredService<IRssDownloadService>();
        var feed = await download.DownloadFeedAsync(server.Url + "feed.xml");
        Assert.Equal(200, feed.StatusCode);
        var media = await download.DownloadMediaAsync(server.Url + "img.png", 7, "dcfile1.png");
        Assert.True(media.Success);
        Assert.True(File.Exists(Path.Combine(Api.MediasDir, "misc", "cache", "rss", "7", "dcfile1.png")));

        var transformed = await scope.ServiceProvider.GetRequiredService<IRssTransformService>().TransformAsync(new TransformRequest
        {
            SourceXml = feed.Content,
            Options = new TransformOptions { MaxItems = 1 }
        });
        Assert.True(transformed.Success);
        var item = Assert.Single(transformed.Items);
        Assert.Equal("New", item.Title);
        // New's pubDate of 09:30 at +0200 becomes 07:30 UTC, and MaxItems 1 leaves New rather than
        // Old.
        Assert.Equal(new DateTime(2003, 6, 11, 7, 30, 0, DateTimeKind.Utc), item.PublishDate);
    }

    [Fact]
    public async Task Rss_preview_processing_returns_the_feed_items()
    {
        using var server = new LocalServer(new() { ["feed.xml"] = ("application/rss+xml", Encoding.UTF8.GetBytes(Feed)) });
        using var scope = Api.Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IRssOrchestrator>().ProcessRssFeedAsync(
            new RssProcessingRequest { Url = server.Url + "feed.xml", Mode = ProcessingMode.Preview, MaxItems = 10 });
        Assert.True(result.Success);
        // Titles are sorted before comparing, because the order in which items come back is not
        // asserted.
        Assert.Equal(new[] { "New", "Old" }, result.Items.Select(i => i.Title).OrderBy(t => t));
        Assert.Equal("http://127.0.0.1/1", result.Items.Single(i => i.Title == "Old").Link);
    }

    [Fact]
    public async Task Rss_download_keeps_cdata_text_as_the_feed_wrote_it()
    {
        using var server = new LocalServer(new()
        {
            ["cdata.xml"] = ("application/rss+xml", Encoding.UTF8.GetBytes(Feed.Replace("<description>first</description>", "<description><![CDATA[<p>Tom & Jerry</p>]]></description>")))
        });
        using var scope = Api.Services.CreateScope();
        var feed = await scope.ServiceProvider.GetRequiredService<IRssDownloadService>().DownloadFeedAsync(server.Url + "cdata.xml");
        var transformed = await scope.ServiceProvider.GetRequiredService<IRssTransformService>().TransformAsync(new TransformRequest { SourceXml = feed.Content });
        // The CDATA description keeps its raw ampersand and tags, neither escaped nor stripped.
        Assert.Equal("<p>Tom & Jerry</p>", transformed.Items.Single(i => i.Title == "Old").Description);
    }

    [Fact]
    public async Task Pipeline_cleans_item_html_before_the_transform()
    {
        var context = new BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline.RssProcessingContext { SourceXml = Feed };
        using var scope = Api.Services.CreateScope();
        var step = scope.ServiceProvider.GetRequiredService<BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline.Steps.HtmlSanitizationStep>();
        // The step rewrites context.SourceXml in place: the script text disappears, while the bold
        // markup stays as escaped text.
        Assert.True((await step.ExecuteAsync(context)).Success);
        Assert.DoesNotContain("alert", context.SourceXml);
        Assert.Contains("&lt;b&gt;bold&lt;/b&gt;", context.SourceXml);
    }

    [Fact]
    public async Task Metadata_migration_turns_mapped_fields_into_a_mapping_and_keeps_a_backup()
    {
        // The nested 12 folder holds the old mappedFields form, in which "dc:creator --> Title"
        // must become the mapping entry dc:creator = Title, and the malformed "bad" entry does not
        // stop the migration. The top-level file already uses mapping, so only one file counts as
        // migrated, and exactly one backup matching metadata.json.backup_* is left beside the
        // migrated file.
        string dir = Path.Combine(Api.Root, "migration", "12");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "metadata.json"), """{"mappedFields":["dc:creator --> Title","bad"]}""");
        File.WriteAllText(Path.Combine(Api.Root, "migration", "metadata.json"), """{"mapping":{"x":"Link"}}""");

        var migration = Api.Services.CreateScope().ServiceProvider.GetRequiredService<BraraLinCommonFiles.Datas.Common.Services.Interfaces.IMetadataMigrationService>();
        Assert.Equal(1, await migration.MigrateAllMetadataFilesAsync(Path.Combine(Api.Root, "migration")));
        var migrated = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "metadata.json"))).RootElement;
        Assert.Equal("Title", migrated.GetProperty("mapping").GetProperty("dc:creator").GetString());
        Assert.False(migrated.TryGetProperty("mappedFields", out _));
        Assert.Single(Directory.GetFiles(dir, "metadata.json.backup_*"));
    }
}
