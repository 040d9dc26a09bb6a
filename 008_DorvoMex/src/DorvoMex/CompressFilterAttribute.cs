/*
 * After an action runs, swaps its answer's content for a gzip-compressed copy when the request's
 * Accept-Encoding lists gzip.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace DorvoMex
{
    /// <summary>Compresses an action's answer with gzip when the request accepts it.</summary>
    public class CompressFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            HttpResponseMessage response = context.Response;
            if (response == null || response.Content == null) return;
            if (!context.Request.Headers.AcceptEncoding.Any(e => e.Value == "gzip")) return;
            byte[] body = response.Content.ReadAsByteArrayAsync().Result;
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so that ms can still be read after gz is disposed, which flushes
            // the last gzip block.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
                gz.Write(body, 0, body.Length);
            ByteArrayContent content = new ByteArrayContent(ms.ToArray());
            // Content-Length is left out because it described the uncompressed body; the new
            // ByteArrayContent reports the compressed length itself.
            foreach (var h in response.Content.Headers.Where(h => h.Key != "Content-Length"))
                content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            content.Headers.ContentEncoding.Add("gzip");
            response.Content = content;
        }
    }
}
