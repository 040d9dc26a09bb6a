/*
 * Calls the BraraLin web API through the shared in-memory host. Client talks to the program as
 * configured, so every endpoint that reaches SQL Server fails. Rows talks to a copy of the program
 * in which IMediaService is replaced by three fixed rows. Signed adds a bearer token to a GET
 * request, and Legacy posts one genericMethod command and returns its res field. The tests check
 * status codes per library route, downloads by path, and commands that test for, move and copy
 * files in the temporary folders.
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Models.Medias.DTOs;
using BraraLinCommonFiles.Models.Users;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using QuaviZo.sources;

namespace BraraLinWebApi.Tests;

public class MediaLibraryTests
{
    private static readonly Api Api = Api.Shared;
    private static readonly HttpClient Client = Api.CreateClient();

    // The program whose MediaItems rows are 40 a designs folder, 41 a videos folder and 43 a designs file.
    private static readonly HttpClient Rows = Api.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<IMediaService>(new Items(
        new MediaItems { compteur = 40, dirType = 1, type = 0 }, new MediaItems { compteur = 41, dirType = 1, type = 1 },
        new MediaItems { compteur = 43, dirType = 0, type = 0 })))).CreateClient();

    /// <summary>
    /// Only GetMediaItemFromId answers, giving null for an id not in the list; any endpoint that
    /// reaches the other members gets NotSupportedException.
    /// </summary>
    private sealed class Items(params MediaItems[] rows) : IMediaService
    {
        public Task<MediaItems> GetMediaItemFromId(TvtUser user, int id) => Task.FromResult(rows.FirstOrDefault(r => r.compteur == id));
        public Task<List<MediaTreeItemDto>> getMediasFromUserId(TvtUser user, int directoryId, int type, int notBase64, int specialParameter) => throw new NotSupportedException();
        public Task<List<MediaTreeItemDto>> searchMediasByNameAsync(TvtUser user, string term, int type) => throw new NotSupportedException();
        public Task<List<MediaTreeItemDto>> searchMedias(TvtUser user, int type, int level, string term, bool includeSubdir, int notBase64, int createDateMode) => throw new NotSupportedException();
        public Task<string> GetFullPath(TvtUser user, int id) => throw new NotSupportedException();
    }

    /// <summary>
    /// An HS256 JSON web token with issuer BraraLinWebApi, audience BraraLin and email and sub
    /// claims; the signed calls pass only while the program checks tokens against these same values
    /// and key.
    /// </summary>
    private static HttpRequestMessage Signed(string path) => new HttpRequestMessage(HttpMethod.Get, path)
    {
        Headers =
        {
            Authorization = new("Bearer", new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = "BraraLinWebApi",
                Audience = "BraraLin",
                Subject = new ClaimsIdentity(new[] { new Claim("email", "a@b.c"), new Claim("sub", "1") }),
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.UTF8.GetBytes("set-your-own-signing-key-of-32-bytes-or-more")), SecurityAlgorithms.HmacSha256)
            }))
        }
    };

    /// <summary>
    /// The query carries every parameter, with s1 escaped and s2 empty, and no body. res is
    /// returned as text: a JSON string gives its plain value. An answer without res throws.
    /// </summary>
    private static async Task<string> Legacy(int com, int val1 = 0, int val2 = 0, string s1 = "")
    {
        var response = await Client.PostAsync($"/genericMethod?com={com}&val1={val1}&val2={val2}&s1={Uri.EscapeDataString(s1)}&s2=", null);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("res").ToString();
    }

    [Theory]
    [InlineData("media", true)]
    [InlineData("playlist", true)]
    [InlineData("command", false)]
    [InlineData("design", false)]
    [InlineData("widget", false)]
    public async Task Each_library_route_answers_its_endpoints_for_a_signed_caller(string route, bool files)
    {
        // Without a token, the answer is 401 before any data is read.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync($"/{route}/folder/0/content")).StatusCode);
        // The caller's folders are read from SQL Server, which is not here.
        Assert.Equal(HttpStatusCode.InternalServerError, (await Client.SendAsync(Signed($"/{route}/summary"))).StatusCode);
        // Under Client the media and playlist file endpoints reach the database and fail with 500;
        // the other three routes answer 405 on this path.
        Assert.Equal(files ? HttpStatusCode.InternalServerError : HttpStatusCode.MethodNotAllowed,
            (await Client.SendAsync(Signed($"/{route}/file/1/metadata"))).StatusCode);
        // By id, a folder or file of another library is not found, as an unknown id is.
        Assert.Equal(files ? HttpStatusCode.OK : HttpStatusCode.MethodNotAllowed, (await Rows.SendAsync(Signed($"/{route}/folder/41"))).StatusCode);
        // Row 40 is a folder of type 0 and row 43 a file of type 0; media and playlist both answer
        // 404 for them, while row 41, a folder of type 1, gave 200.
        Assert.Equal(files ? HttpStatusCode.NotFound : HttpStatusCode.MethodNotAllowed, (await Rows.SendAsync(Signed($"/{route}/folder/40"))).StatusCode);
        Assert.Equal(files ? HttpStatusCode.NotFound : HttpStatusCode.MethodNotAllowed, (await Rows.SendAsync(Signed($"/{route}/file/43/metadata"))).StatusCode);
    }

    [Fact]
    public async Task Download_by_path_serves_a_file_and_its_thumbnail_in_a_subfolder()
    {
        string dir = Path.Combine(Api.MediasDir, "images", "nested", "sub");
        Directory.CreateDirectory(Path.Combine(dir, "temp"));
        File.WriteAllBytes(Path.Combine(dir, "b.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 1 });
        // The thumbnail lives in a temp subfolder beside the file, named after the file with its
        // dot turned into an underscore and .jpg added: b.png gives temp/b_png.jpg.
        File.WriteAllBytes(Path.Combine(dir, "temp", "b_png.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 2 });

        // GetByteArrayAsync throws on a status that is not a success, so these lines also assert
        // success.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1 }, await Client.GetByteArrayAsync("/Media/download/download/path/images/nested/sub/b.png"));
        // %5C is an escaped backslash: the path may use either separator, and thumbnail=true
        // serves the temp image in place of the file.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 2 }, await Client.GetByteArrayAsync("/Media/download/download/path/images%5Cnested%5Csub%5Cb.png?thumbnail=true"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("/Media/download/download/path/images/nested/sub/c.png")).StatusCode);
    }

    [Fact]
    public async Task Upload_log_and_cloud_copy_commands_reach_files_in_subfolders()
    {
        // Uploads are looked up relative to this private temp folder inside BraraLinDir.
        string temp = Path.Combine(Api.BraraLinDir, "nv", "upload", "braralin", "prive", "temp");
        Directory.CreateDirectory(Path.Combine(temp, "up"));
        File.WriteAllText(Path.Combine(temp, "up", "f.zip"), "z");
        // Command 6 answers yes when the file exists, and the backslash form finds it; a name that
        // is not there answers an empty string.
        Assert.Equal("yes", await Legacy(6, s1: "up\\f.zip"));
        Assert.Equal("", await Legacy(6, s1: "up/g.zip"));

        // Command 16 takes the log named log_{val1}_{val2 as six digits}.zip: val1 8 and val2 3
        // give log_8_000003.zip, which goes to logfiles/Player-PCs/8/log_000003.zip. The file is
        // moved, not copied, and the command's answer is not checked.
        File.WriteAllText(Path.Combine(temp, "log_8_000003.zip"), "l");
        await Legacy(16, val1: 8, val2: 3);
        Assert.True(File.Exists(Path.Combine(Api.MediasDir, "logfiles", "Player-PCs", "8", "log_000003.zip")));
        Assert.False(File.Exists(Path.Combine(temp, "log_8_000003.zip")));

        Directory.CreateDirectory(Path.Combine(Api.MediasDir, "videos", "cloud", "my clips"));
        File.WriteAllText(Path.Combine(Api.MediasDir, "videos", "cloud", "my clips", "v.mp4"), "v");
        // Command 44 takes a TVTCloud:/Medias/ path with URL escapes, so %20 becomes the space of
        // my clips.
        await Legacy(44, s1: "TVTCloud:/Medias/videos/cloud/my%20clips/v.mp4");
        // MediasDir + "bis" is a string concatenation, so the copy goes to a sibling folder, e.g.
        // .../Medias becomes .../Mediasbis, and keeps only the file name, without its subfolders.
        Assert.Equal("v", File.ReadAllText(Path.Combine(Api.MediasDir + "bis", "v.mp4")));
    }
}
