/*
 * Checks RSS, Atom and RDF feed text, transformed XML, feed URLs, content size and declared
 * encodings. Each public method builds a fresh RssValidationResult that starts valid, and the code
 * sets IsValid to false only next to an AddError call; warnings leave it valid, and extra facts go
 * into Details. ValidateFeedAsync parses the XML and lets DetectFeedType choose one of three
 * private structure checks, which add to the same result object. It then records the Dublin Core
 * and media flags. The only shared state is the logger and the static namespaces, so calls need no
 * particular order.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Models.RSS;
using BraraLinCommonFiles.Models.Container;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Service de validation RSS/XML
    /// </summary>
    public class RssValidationService : IRssValidationService
    {
        private readonly ILogger<RssValidationService> _logger;
        
        // Namespaces connus et valides
        private static readonly XNamespace DublinCore = "http://purl.org/dc/elements/1.1/";
        /// <summary>
        /// Any element in this namespace makes HasMediaContent true.
        /// </summary>
        private static readonly XNamespace MediaRss = "http://search.yahoo.com/mrss/";
        /// <summary>
        /// Used both to recognise an Atom root and to qualify the entry lookup, so a feed element
        /// outside this namespace is not treated as Atom.
        /// </summary>
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        public RssValidationService(ILogger<RssValidationService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Valide un flux RSS/XML de manière sécurisée
        /// </summary>
        public async Task<RssValidationResult> ValidateFeedAsync(string sourceXml)
        {
            // The parsing and checks run synchronously on a thread-pool thread, and the awaited
            // task hands back the finished result.
            return await Task.Run(() =>
            {
                var result = new RssValidationResult { IsValid = true };

                // Stops before parsing, so a null or blank string gives EMPTY_FEED instead of an
                // XmlException.
                if (string.IsNullOrWhiteSpace(sourceXml))
                {
                    result.AddError("EMPTY_FEED", "Le flux RSS est vide");
                    result.IsValid = false;
                    return result;
                }

                try
                {
                    var xDoc = XDocument.Parse(sourceXml);
                    var root = xDoc.Root;

                    if (root == null)
                    {
                        result.AddError("NO_ROOT", "Pas d'élément racine trouvé");
                        result.IsValid = false;
                        return result;
                    }

                    // Détection du type de feed
                    var feedType = DetectFeedType(root);
                    // Exposes which branch of the switch ran, so callers can read ItemCount and
                    // the warnings in context.
                    result.Details["FeedType"] = feedType;

                    // Validation structure selon le type
                    switch (feedType)
                    {
                        // DetectFeedType only returns "atom", "rdf" or "rss", so the default
                        // branch handles exactly the RSS case.
                        case "atom":
                            ValidateAtomFeed(root, result);
                            break;
                        case "rdf":
                            ValidateRdfFeed(root, result);
                            break;
                        default:
                            ValidateRssFeed(root, result);
                            break;
                    }

                    // Validation Dublin Core
                    var hasDublinCore = HasDublinCore(root);
                    // Computed even when the structure check above reported errors, because the
                    // validators only add to the result and never stop this flow.
                    result.Details["HasDublinCore"] = hasDublinCore;

                    // Validation Media RSS
                    var hasMediaContent = HasMediaContent(root);
                    result.Details["HasMediaContent"] = hasMediaContent;

                    // Logged only when parsing succeeded; a structurally invalid feed still
                    // reaches this line.
                    _logger.LogDebug($"[RSS_VALIDATION] Flux validé - Type: {feedType}, Dublin Core: {hasDublinCore}");
                }
                catch (System.Xml.XmlException xmlEx)
                {
                    result.AddError("INVALID_XML", $"XML invalide: {xmlEx.Message}");
                    result.IsValid = false;
                }
                catch (Exception ex)
                {
                    result.AddError("VALIDATION_ERROR", $"Erreur validation: {ex.Message}");
                    result.IsValid = false;
                }

                return result;
            });
        }

        /// <summary>
        /// Valide un mapping RSS
        /// </summary>
        public async Task<RssValidationResult> ValidateMappingAsync(RssMappingModel mapping, string sourceXml)
        {
            return await Task.Run(() =>
            {
                var result = new RssValidationResult { IsValid = true };

                if (mapping == null)
                {
                    result.AddError("NULL_MAPPING", "Mapping null");
                    result.IsValid = false;
                    return result;
                }

                // Relies entirely on the mapping's own IsValid flag, so a valid mapping returns a
                // result with no details.
                if (!mapping.IsValid)
                {
                    result.AddError("INVALID_MAPPING", "Mapping invalide");
                    result.IsValid = false;
                    return result;
                }

                return result;
            });
        }

        /// <summary>
        /// Valide un XML transformé
        /// </summary>
        public async Task<RssValidationResult> ValidateTransformationAsync(string transformedXml)
        {
            return await Task.Run(() =>
            {
                var result = new RssValidationResult { IsValid = true };

                if (string.IsNullOrWhiteSpace(transformedXml))
                {
                    result.AddError("EMPTY_TRANSFORMED", "XML transformé vide");
                    result.IsValid = false;
                    return result;
                }

                try
                {
                    var xDoc = XDocument.Parse(transformedXml);
                    
                    // Vérifier structure BraraLin
                    if (xDoc.Root?.Name.LocalName != "BraraLinDatas") 
                    {
                        // Also reached when Root is null, because the null-conditional yields
                        // null, which never equals "BraraLinDatas".
                        result.AddError("INVALID_ROOT", "Racine doit être BraraLinDatas");
                        result.IsValid = false;
                        return result;
                    }

                    // Vérifier items
                    var items = xDoc.Root.Descendants("BraraLinData").ToList();
                    // Descendants matches BraraLinData elements without a namespace at any depth,
                    // and finding none is only a warning, so the result stays valid.
                    if (!items.Any())
                    {
                        result.AddWarning("NO_ITEMS", "Aucun item BraraLinData trouvé");
                    }

                    result.Details["ItemCount"] = items.Count;
                }
                catch (System.Xml.XmlException xmlEx)
                {
                    // Only XmlException is caught here; any other exception faults the returned
                    // task and is rethrown to the awaiting caller.
                    result.AddError("INVALID_TRANSFORMED_XML", $"XML transformé invalide: {xmlEx.Message}");
                    result.IsValid = false;
                }

                return result;
            });
        }

        /// <summary>
        /// Valide une URL RSS de manière sécurisée
        /// </summary>
        public async Task<RssValidationResult> ValidateUrlAsync(string url)
        {
            return await Task.Run(() =>
            {
                var result = new RssValidationResult { IsValid = true };

                if (string.IsNullOrWhiteSpace(url))
                {
                    result.AddError("EMPTY_URL", "URL vide");
                    result.IsValid = false;
                    return result;
                }

                // Strings that can't form an absolute URI stop here, while absolute ones with
                // another scheme such as ftp stop at the scheme check.
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    result.AddError("INVALID_URL", "URL invalide");
                    result.IsValid = false;
                    return result;
                }

                if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    result.AddError("INVALID_SCHEME", "Seuls HTTP et HTTPS sont supportés");
                    result.IsValid = false;
                    return result;
                }

                return result;
            });
        }

        /// <summary>
        /// Valide la taille du contenu
        /// </summary>
        public RssValidationResult ValidateSize(string content, int maxSizeKb = 5000)
        {
            var result = new RssValidationResult { IsValid = true };

            // Only null or empty fails; whitespace-only content is measured like any other text.
            if (string.IsNullOrEmpty(content))
            {
                result.AddError("EMPTY_CONTENT", "Contenu vide");
                result.IsValid = false;
                return result;
            }

            // Counts UTF-8 bytes, so "é" counts as 2, and integer division truncates: with the
            // default 5000, 5,121,023 bytes gives 5000 KB and no warning, while 5,121,024 gives
            // 5001. Going over the limit is only a warning, so IsValid stays true.
            var sizeKb = Encoding.UTF8.GetByteCount(content) / 1024;
            if (sizeKb > maxSizeKb)
            {
                result.AddWarning("LARGE_CONTENT", $"Contenu volumineux: {sizeKb}KB > {maxSizeKb}KB");
            }

            result.Details["SizeKb"] = sizeKb;
            return result;
        }

        /// <summary>
        /// Valide l'encodage déclaré
        /// </summary>
        public RssValidationResult ValidateEncoding(string content, string declaredEncoding)
        {
            var result = new RssValidationResult { IsValid = true };

            // A null or blank encoding name returns a valid result with no EncodingValid entry.
            if (!string.IsNullOrWhiteSpace(declaredEncoding))
            {
                try
                {
                    System.Text.Encoding.GetEncoding(declaredEncoding);
                    result.Details["EncodingValid"] = true;
                }
                catch
                {
                    // Any failure to resolve the name, whatever the exception, becomes a warning
                    // and leaves the result valid.
                    result.AddWarning("INVALID_ENCODING", $"Encodage déclaré invalide: {declaredEncoding}");
                    result.Details["EncodingValid"] = false;
                }
            }

            return result;
        }

        #region Méthodes privées

        private string DetectFeedType(XElement root)
        {
            // Lower-casing lets "RDF" from rdf:RDF match "rdf". The order of the checks decides
            // ties, and anything unmatched falls back to "rss". For example, a feed root without
            // the Atom namespace becomes "rss" and then fails NO_CHANNEL.
            var rootName = root.Name.LocalName.ToLower();
            
            if (rootName == "feed" && root.Name.Namespace == Atom)
                return "atom";
            
            // Any namespace URI containing "rdf" counts, including the RDF syntax namespace on an
            // rdf:RDF root.
            if (rootName == "rdf" || root.Name.NamespaceName.Contains("rdf"))
                return "rdf";
            
            if (rootName == "rss")
            {
                var version = root.Attribute("version")?.Value;
                // An rss root declaring version 1.0 is routed to the RDF checks instead of the
                // channel checks.
                if (version == "1.0")
                    return "rdf";
                return "rss";
            }
            
            return "rss"; // Défaut
        }

        private void ValidateRssFeed(XElement root, RssValidationResult result)
        {
            // Looks only for a direct child channel with no namespace; without it the title and
            // item checks are skipped.
            var channel = root.Element("channel");
            if (channel == null)
            {
                result.AddError("NO_CHANNEL", "Élément channel manquant");
                result.IsValid = false;
                return;
            }

            // Vérifier éléments obligatoires
            if (string.IsNullOrWhiteSpace(channel.Element("title")?.Value))
            {
                result.AddError("NO_TITLE", "Titre du channel manquant");
                // A missing title is an error, but the method goes on so the item count is still
                // recorded.
                result.IsValid = false;
            }

            // Only the element's presence is checked, so an empty description passes.
            if (channel.Element("description") == null)
            {
                result.AddWarning("NO_DESCRIPTION", "Élément description du channel manquant");
            }

            // Vérifier items
            var items = channel.Elements("item").ToList();
            result.Details["ItemCount"] = items.Count;
            
            if (!items.Any())
            {
                result.AddWarning("NO_ITEMS", "Aucun item trouvé");
            }
        }

        private void ValidateAtomFeed(XElement root, RssValidationResult result)
        {
            // Counts only direct children in the Atom namespace and reports a missing entry as a
            // warning, never as an error.
            var entries = root.Elements(Atom + "entry").ToList();
            result.Details["ItemCount"] = entries.Count;
            
            if (!entries.Any())
            {
                result.AddWarning("NO_ENTRIES", "Aucun entry trouvé");
            }
        }

        private void ValidateRdfFeed(XElement root, RssValidationResult result)
        {
            // Matches "item" at any depth, in any namespace and in any letter case.
            var items = root.Descendants().Where(e => e.Name.LocalName.ToLower() == "item").ToList();
            result.Details["ItemCount"] = items.Count;
            
            if (!items.Any())
            {
                result.AddWarning("NO_ITEMS", "Aucun item trouvé");
            }
        }

        private bool HasDublinCore(XElement root)
        {
            // True if the root declares the Dublin Core namespace even when no element uses it, or
            // if any descendant element is in it. Declarations on deeper elements count only
            // through elements that use them.
            return root.Attributes().Any(a => a.IsNamespaceDeclaration && a.Value == DublinCore.NamespaceName) ||
                   root.Descendants().Any(e => e.Name.Namespace == DublinCore);
        }

        private bool HasMediaContent(XElement root)
        {
            // An element named enclosure counts in any namespace, alongside any element in the
            // Media RSS namespace.
            return root.Descendants().Any(e => 
                e.Name.Namespace == MediaRss || 
                e.Name.LocalName == "enclosure");
        }

        #endregion
    }
}
