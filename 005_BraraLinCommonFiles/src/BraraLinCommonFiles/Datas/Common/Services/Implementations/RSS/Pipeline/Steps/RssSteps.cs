/*
 * Seven pipeline steps, numbered 1 to 7 by Order, share one RssProcessingContext. The first step
 * validates and downloads the feed into SourceXml. Mapping detection may set Mapping from a saved
 * record set. Sanitization rewrites the item HTML inside SourceXml. Transformation stores
 * Transform. The media step rewrites media URLs inside Transform to cached files. Persistence
 * writes everything to disk. The media and persistence steps run only in Update mode, and each
 * creates the record set if RecordSetId is still null.
 */
using System.Xml.Linq;
using BraraLinCommonFiles.Datas.Common.Security.Content;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Checks the URL, downloads the feed and checks its size, encoding and structure.
    /// </summary>
    public class SecurityValidationStep : RssProcessingStepBase
    {
        private readonly IRssValidationService _validation;
        private readonly IRssDownloadService _download;

        public SecurityValidationStep(IRssValidationService validation, IRssDownloadService download)
        {
            _validation = validation;
            _download = download;
        }

        public override string StepName => "SecurityValidation";
        public override int Order => 1;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            // The URL is checked before anything is downloaded. Every URL error is joined with ";
            // " into the failure message.
            var url = await _validation.ValidateUrlAsync(context.Request.Url);
            if (!url.IsValid)
                return StepResult.Fail("INVALID_URL", string.Join("; ", url.Errors));

            var downloaded = await _download.DownloadFeedAsync(context.Request.Url, context.Request.Encoding);
            context.SourceXml = downloaded.Content;
            context.DetectedEncoding = downloaded.DetectedEncoding;
            // The record set id comes only from the request here, so it stays null for a new feed
            // until a later step creates one.
            context.RecordSetId = context.Request.ExistingRecordSetId;

            // Both checks run while the array is built, size first and then structure. The loop
            // reports the first failing check. Warnings from a check that passed before it have
            // already been added.
            foreach (var check in new[] { _validation.ValidateSize(downloaded.Content), await _validation.ValidateFeedAsync(downloaded.Content) })
            {
                if (!check.IsValid)
                    return StepResult.Fail("INVALID_FEED", string.Join("; ", check.Errors));
                context.Warnings.AddRange(check.Warnings);
            }
            return StepResult.Ok($"{downloaded.ContentLength} octets, {downloaded.DetectedEncoding}");
        }
    }

    /// <summary>
    /// Takes the custom mapping saved with an existing record set, when it has one.
    /// </summary>
    public class MappingDetectionStep : RssProcessingStepBase
    {
        private readonly IRssPersistenceService _persistence;
        private readonly IRssValidationService _validation;

        public MappingDetectionStep(IRssPersistenceService persistence, IRssValidationService validation)
        {
            _persistence = persistence;
            _validation = validation;
        }

        public override string StepName => "MappingDetection";
        public override int Order => 2;

        /// <summary>
        /// A request without an existing record set skips this step. RunAsync therefore relies on
        /// the id being present.
        /// </summary>
        public override bool CanSkip(RssProcessingContext context) => context.Request.ExistingRecordSetId == null;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            var metadata = await _persistence.LoadMetadataAsync(context.Request.ExistingRecordSetId!.Value);
            // When there is no saved metadata or no saved mapping, Mapping stays null and the
            // transform uses its default mapping.
            if (metadata?.Mapping == null)
                return StepResult.Ok("mapping par défaut");
            // The saved mapping is checked against the feed just downloaded. An invalid mapping
            // only turns its errors into warnings, and the step still succeeds.
            var check = await _validation.ValidateMappingAsync(metadata.Mapping, context.SourceXml);
            if (check.IsValid)
                context.Mapping = metadata.Mapping;
            else
                context.Warnings.AddRange(check.Errors);
            return StepResult.Ok(check.IsValid ? "mapping personnalisé" : "mapping ignoré");
        }
    }

    /// <summary>
    /// Source plug-ins: no plug-in is installed with the server, so the feed passes unchanged.
    /// </summary>
    public class PluginApplicationStep : RssProcessingStepBase
    {
        public override string StepName => "PluginApplication";
        public override int Order => 3;

        protected override Task<StepResult> RunAsync(RssProcessingContext context) => Task.FromResult(StepResult.Ok("aucun plugin"));
    }

    /// <summary>
    /// Cleans the HTML of every item's text (description, summary, content) before the transform reads it.
    /// </summary>
    public class HtmlSanitizationStep : RssProcessingStepBase
    {
        /// <summary>
        /// Names are compared by local name only, so an element such as content:encoded matches
        /// "encoded" whatever its namespace is.
        /// </summary>
        private static readonly HashSet<string> HtmlElements = new HashSet<string> { "description", "summary", "content", "encoded" };
        private readonly IContentSanitizer _sanitizer;

        public HtmlSanitizationStep(IContentSanitizer sanitizer)
        {
            _sanitizer = sanitizer;
        }

        public override string StepName => "HtmlSanitization";
        public override int Order => 4;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            var doc = XDocument.Parse(context.SourceXml);
            int cleaned = 0;
            // Only elements without child elements are taken, so their Value is their own text.
            // The list is materialised first because the loop changes element values.
            foreach (var element in doc.Descendants().Where(e => HtmlElements.Contains(e.Name.LocalName) && !e.HasElements).ToList())
            {
                string clean = await _sanitizer.SanitizeHtmlAsync(element.Value);
                if (clean != element.Value)
                {
                    element.Value = clean;
                    cleaned++;
                }
            }
            // SourceXml is rewritten only if at least one field changed. XDocument.ToString leaves
            // out the declaration, so the declaration is added back in front. A document without
            // one gets nothing added.
            if (cleaned > 0)
                context.SourceXml = doc.Declaration + doc.ToString(SaveOptions.DisableFormatting);
            return StepResult.Ok($"{cleaned} champs nettoyés");
        }
    }

    public class TransformationStep : RssProcessingStepBase
    {
        private readonly IRssTransformService _transform;

        public TransformationStep(IRssTransformService transform)
        {
            _transform = transform;
        }

        public override string StepName => "Transformation";
        public override int Order => 5;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            var result = await _transform.TransformAsync(new TransformRequest
            {
                SourceXml = context.SourceXml,
                Mapping = context.Mapping,
                Options = new TransformOptions { MaxItems = context.Request.MaxItems }
            });
            context.Transform = result;
            // The item count is recorded even when the transform reports failure.
            context.Statistics.ItemsProcessed = result.Items.Count;
            // A failed transform with no error list still gets a message saying the feed had no
            // valid item.
            return result.Success ? StepResult.Ok($"{result.Items.Count} items")
                : StepResult.Fail("TRANSFORM_FAILED", result.Errors.Count > 0 ? string.Join("; ", result.Errors) : "flux sans item valide");
        }
    }

    /// <summary>
    /// Downloads the first media of each item as dcfileN (N = the item's position) into the record set's cache
    /// and points the transformed XML and JSON at TVTCloud:Medias/misc/cache/rss/{id}/dcfileN.
    /// </summary>
    public class MediaProcessingStep : RssProcessingStepBase
    {
        private readonly IRssDownloadService _download;
        private readonly IRssPersistenceService _persistence;

        public MediaProcessingStep(IRssDownloadService download, IRssPersistenceService persistence)
        {
            _download = download;
            _persistence = persistence;
        }

        public override string StepName => "MediaProcessing";
        public override int Order => 6;

        /// <summary>
        /// Media are fetched only in Update mode, only when the request asks for downloads, and
        /// only once a transform exists.
        /// </summary>
        public override bool CanSkip(RssProcessingContext context) =>
            context.Request.Mode != ProcessingMode.Update || !context.Request.DownloadMedia || context.Transform == null;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            // If no record set exists yet, the one for this URL is found or created and kept in
            // the context, so the persistence step reuses it.
            context.RecordSetId ??= await _persistence.CreateRecordSetAsync(context.Request.Url);
            int id = context.RecordSetId.Value;
            var transform = context.Transform!;
            for (int i = 0; i < transform.Items.Count; i++)
            {
                // Only the first media entry with a non-empty URL is used. An item whose URL is
                // missing or not absolute is skipped without a warning.
                var url = transform.Items[i].Media.FirstOrDefault(m => !string.IsNullOrEmpty(m.Url))?.Url;
                if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                    continue;
                // The number is the item's position plus one, and the extension comes from the URL
                // path without its query. For example, the third item with a URL path ending in
                // a.jpg and a query string gets dcfile3.jpg.
                string fileName = $"dcfile{i + 1}{Path.GetExtension(uri.LocalPath)}";
                var media = await _download.DownloadMediaAsync(url, id, fileName);
                if (!media.Success)
                {
                    // A failed download adds a warning and leaves that item's URL unchanged. The
                    // step goes on with the next item.
                    context.Warnings.Add($"MEDIA_FAILED: {url}: {media.ErrorMessage}");
                    continue;
                }
                context.Statistics.MediaDownloaded++;
                string local = $"TVTCloud:Medias/misc/cache/rss/{id}/{fileName}";
                // The XML may hold the URL in escaped form, with & written as &amp;, so that form
                // is replaced first and the raw form second. The JSON gets only the raw
                // replacement.
                transform.TransformedXml = transform.TransformedXml.Replace(System.Security.SecurityElement.Escape(url), local).Replace(url, local);
                transform.TransformedJson = transform.TransformedJson?.Replace(url, local);
            }
            return StepResult.Ok($"{context.Statistics.MediaDownloaded} médias");
        }
    }
    /// <summary>
    /// Saves the source and the transformed record set, then removes the media files no item uses any more.
    /// </summary>
    public class PersistenceStep : RssProcessingStepBase
    {
        private readonly IRssPersistenceService _persistence;
        private readonly IRssDownloadService _download;

        public PersistenceStep(IRssPersistenceService persistence, IRssDownloadService download)
        {
            _persistence = persistence;
            _download = download;
        }

        public override string StepName => "Persistence";
        public override int Order => 7;

        /// <summary>
        /// Nothing is written outside Update mode.
        /// </summary>
        public override bool CanSkip(RssProcessingContext context) => context.Request.Mode != ProcessingMode.Update;

        protected override async Task<StepResult> RunAsync(RssProcessingContext context)
        {
            context.RecordSetId ??= await _persistence.CreateRecordSetAsync(context.Request.Url);
            int id = context.RecordSetId.Value;
            // The source is saved first and the transformed set second. The media cleanup comes
            // last and reads the final TransformedXml, which already points at the local file
            // names from the media step.
            await _download.SaveSourceAsync(id, context.SourceXml);
            await _persistence.SaveAsync(id, context.Transform!, context.DetectedEncoding, context.Mapping);
            await _download.CleanOrphanedMediaAsync(id, context.Transform!.TransformedXml, context.Request.PreserveRecentFiles);
            return StepResult.Ok($"RecordSet {id}");
        }
    }
}
