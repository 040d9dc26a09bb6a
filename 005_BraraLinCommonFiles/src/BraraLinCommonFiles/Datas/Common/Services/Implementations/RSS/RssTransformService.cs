/*
 * Converts an RSS 2.0, RSS 1.0/RDF or Atom feed, given as an XML string, into a flat list of
 * items. It then renders that list as a fixed-layout BraraLinDatas XML document, optionally as
 * indented JSON, and as a media list deduplicated by URL. TransformAsync drives the pipeline: it
 * detects the feed type and declared encoding, parses the source, extracts items through either a
 * caller-supplied field mapping or built-in per-format lookups, trims the list to a maximum count,
 * generates the outputs and re-parses the generated XML to decide success. Most stages catch their
 * own exceptions and return a fallback value, so failures mostly show up as log entries, shorter
 * lists or a false Success flag rather than thrown exceptions. The logger is the only instance
 * state; everything else passes between methods as arguments.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Models.Container;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Service de transformation RSS générique pour BraraLin4
    /// Convertit n'importe quel flux RSS en format BraraLinDatas + JSON
    /// </summary>
    public class RssTransformService : IRssTransformService
    {
        /// <summary>
        /// The only instance state: every stage writes its diagnostics here, and no other data is
        /// kept between calls.
        /// </summary>
        private readonly ILogger<RssTransformService> _logger;

        // Espaces de noms standards RSS/Atom
        private static readonly XNamespace DublinCore = "http://purl.org/dc/elements/1.1/";
        /// <summary>
        /// Media RSS namespace, used for media:content lookups both in the mapped path (prefix
        /// "media:") and in ExtractAdditionalMedia.
        /// </summary>
        private static readonly XNamespace MediaRss = "http://search.yahoo.com/mrss/";
        /// <summary>
        /// Content module namespace; content:encoded read from it can replace the plain description
        /// when it is longer.
        /// </summary>
        private static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";
        /// <summary>
        /// Atom namespace. DetectFeedTypeAsync identifies Atom feeds by a "feed" root in this
        /// namespace, and Atom entry fields and link/category elements are looked up in it.
        /// </summary>
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        /// <summary>
        /// RSS 1.0 namespace, tried as a fallback when an unprefixed name finds nothing without a
        /// namespace, because RSS 1.0 items put their title, link and description in this
        /// namespace.
        /// </summary>
        private static readonly XNamespace Rss10 = "http://purl.org/rss/1.0/";

        // Formats de date courants en RSS
        private static readonly string[] DateFormats = new string[]
        {
            "ddd, dd MMM yyyy HH:mm:ss zzz",
            "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
            "yyyy-MM-dd'T'HH:mm:ssK",
            "yyyy-MM-dd'T'HH:mm:ss.fffK",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd",
            "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy"
        };

        /// <summary>
        /// The logger is stored as given, and every method later calls it without a null check, so
        /// one must be supplied.
        /// </summary>
        public RssTransformService(ILogger<RssTransformService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Transforme un flux RSS complet en BraraLinDatas + JSON
        /// </summary>
        public async Task<TransformResult> TransformAsync(TransformRequest request)
        {
            // A null request or a blank SourceXml is rejected before any detection or parsing; the
            // returned result carries one error message and no Metadata.
            if (request == null || string.IsNullOrWhiteSpace(request.SourceXml))
            {
                return new TransformResult
                {
                    Success = false,
                    Errors = new List<string> { "Requête invalide ou XML source vide" }
                };
            }

            // Metadata is filled before the try block. An explicit SourceType skips detection;
            // otherwise DetectFeedTypeAsync parses the XML separately and falls back to "rss" on
            // malformed input, so a bad document is only reported once the parse inside the try
            // throws. The encoding comes from the declaration text, not from any bytes.
            var result = new TransformResult
            {
                Metadata = new TransformMetadata
                {
                    SourceFormat = request.SourceType ?? await DetectFeedTypeAsync(request.SourceXml),
                    SourceEncoding = DetectEncoding(request.SourceXml)
                }
            };

            try
            {
                // Log des paramètres d'entrée avec détails sur le mapping
                _logger.LogInformation($"[RSS_TRANSFORM] Début transformation - Type: {result.Metadata.SourceFormat}, " +
                    $"Mapping: {(request.Mapping?.IsValid == true ? "Personnalisé" : "Par défaut")}");

                // The same IsValid test decides, item by item, between mapped and default
                // extraction; the mapping is logged only when it passes.
                if (request.Mapping?.IsValid == true)
                {
                    _logger.LogInformation($"[RSS_TRANSFORM] Détails du mapping - Description: '{request.Mapping.Description}', " +
                        $"PubDate: '{request.Mapping.PubDate}', Category: '{request.Mapping.Category}'");
                }

                // Étape 1: Extraction des items avec mapping optionnel
                var doc = XDocument.Parse(request.SourceXml);
                // The feed type chosen above decides whether "entry" or "item" elements are
                // collected; a null or zero MaxItems means no limit.
                var items = await ExtractItemsAsync(doc, result.Metadata.SourceFormat, request.Mapping, request.Options?.MaxItems);
                result.Items = items;
                // ItemCount reflects the list after any MaxItems trimming, not the number of
                // elements found in the source.
                result.Metadata.ItemCount = items.Count;

                // Étape 2: Génération BraraLinDatas XML
                result.TransformedXml = await GenerateBraraLinXmlAsync(items, request.Options);

                // Étape 3: Génération JSON si demandé
                if (request.Options?.IncludeJson != false)
                {
                    // JSON is produced unless Options explicitly sets IncludeJson to false, so a
                    // null Options still yields JSON.
                    result.TransformedJson = await GenerateJsonAsync(items);
                }

                // Étape 4: Extraction des médias
                result.MediaItems = ExtractMediaItems(items);
                // The media count is taken after URL deduplication across all items, so two items
                // sharing one image URL count once.
                result.Metadata.MediaCount = result.MediaItems.Count;

                // Étape 5: Validation
                if (request.Options?.ValidateOutput != false)
                {
                    // Validation re-parses the generated XML. A feed that yielded zero items, or
                    // whose items all lack titles, ends with Success false even though every step
                    // ran; a null Options still runs validation.
                    result.Success = await ValidateTransformedXmlAsync(result.TransformedXml);
                }
                else
                {
                    result.Success = true;
                }

                _logger.LogInformation($"[RSS_TRANSFORM] Transformation terminée - {result.Metadata.ItemCount} items, {result.Metadata.MediaCount} médias");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[RSS_TRANSFORM] Erreur lors de la transformation");
                result.Success = false;
                // Any exception from parsing or later steps lands here; the partly filled result
                // (metadata, possibly items) is still returned, with Success false.
                result.Errors.Add($"Erreur de transformation: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Détecte automatiquement le type de flux RSS
        /// </summary>
        public async Task<string> DetectFeedTypeAsync(string sourceXml)
        {
            // The work runs synchronously on a thread-pool thread, and the checks are ordered:
            // Atom first, then anything RDF-like, then an rss root.
            return await Task.Run(() =>
            {
                try
                {
                    var doc = XDocument.Parse(sourceXml);
                    var root = doc.Root;
                    var rootName = root.Name.LocalName.ToLower();

                    // Atom needs both the local name "feed" and the Atom namespace; a "feed" root
                    // without that namespace falls through to the default "rss".
                    if (rootName == "feed" && root.Name.Namespace == Atom)
                    {
                        _logger.LogDebug("[RSS_TRANSFORM] Type détecté: Atom");
                        return "atom";
                    }

                    // Matches an "rdf" root (compared lowercased, so "RDF" as well) or any root
                    // whose namespace URI contains "rdf", as in RSS 1.0 documents.
                    if (rootName == "rdf" || root.Name.NamespaceName.Contains("rdf"))
                    {
                        _logger.LogDebug("[RSS_TRANSFORM] Type détecté: RDF/RSS 1.0");
                        return "rdf";
                    }

                    if (rootName == "rss")
                    {
                        var version = root.Attribute("version")?.Value;
                        // An <rss version="1.0"> root is treated as RDF so it takes the same
                        // extraction path; "2.0", any other version or a missing attribute gives
                        // "rss".
                        var type = version == "1.0" ? "rdf" : "rss";
                        _logger.LogDebug($"[RSS_TRANSFORM] Type détecté: RSS {version}");
                        return type;
                    }

                    _logger.LogDebug("[RSS_TRANSFORM] Type par défaut: RSS 2.0");
                    // Unknown roots default to "rss", which means items are later searched for
                    // under the name "item".
                    return "rss";
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur détection du type de flux");
                    // Malformed XML or a missing root also gives "rss"; the parse in
                    // TransformAsync then throws and reports the failure.
                    return "rss"; // Par défaut
                }
            });
        }

        /// <summary>
        /// Valide le XML transformé au format BraraLinDatas
        /// </summary>
        public async Task<bool> ValidateTransformedXmlAsync(string transformedXml)
        {
            // Checks only the shape GenerateBraraLinXmlAsync produces: the root name, at least one
            // Item, and at least one Item with a non-blank Title. A parse failure returns false
            // instead of throwing.
            return await Task.Run(() =>
            {
                try
                {
                    var doc = XDocument.Parse(transformedXml);

                    // Vérifier la structure de base
                    if (doc.Root?.Name.LocalName != "BraraLinDatas")
                    {
                        _logger.LogWarning("[RSS_TRANSFORM] XML transformé n'a pas la racine BraraLinDatas");
                        return false;
                    }

                    // Vérifier qu'il y a des items
                    var items = doc.Root.Descendants("Item").ToList();
                    // Items are found with Descendants, so they count wherever they sit under the
                    // root, not only directly inside Items.
                    if (!items.Any())
                    {
                        _logger.LogWarning("[RSS_TRANSFORM] Aucun item Item trouvé");
                        return false;
                    }

                    // Vérifier que les items ont au moins un titre (mais tolérer les items sans titre pour les flux complexes)
                    var itemsWithoutTitle = 0;
                    // Example: of three items, one with a blank title gives itemsWithoutTitle = 1,
                    // below 3, so the document passes with a warning; three blank titles give 3 ==
                    // 3 and the document is rejected.
                    foreach (var item in items)
                    {
                        var title = item.Element("Title")?.Value;
                        if (string.IsNullOrWhiteSpace(title))
                        {
                            itemsWithoutTitle++;
                            _logger.LogWarning("[RSS_TRANSFORM] Item sans titre trouvé - toléré");
                        }
                    }

                    // Ne plus exiger que TOUS les items aient un titre, juste qu'au moins un en ait un
                    if (itemsWithoutTitle == items.Count)
                    {
                        _logger.LogError("[RSS_TRANSFORM] Aucun item n'a de titre - flux rejeté");
                        return false;
                    }

                    if (itemsWithoutTitle > 0)
                    {
                        _logger.LogWarning($"[RSS_TRANSFORM] {itemsWithoutTitle}/{items.Count} items sans titre - accepté");
                    }

                    _logger.LogDebug($"[RSS_TRANSFORM] Validation réussie - {items.Count} items");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur validation XML transformé");
                    return false;
                }
            });
        }

        /// <summary>
        /// Extrait toutes les URLs de médias des données transformées
        /// </summary>
        public async Task<string[]> ExtractMediaUrlsAsync(string transformedXml)
        {
            // Collects absolute URLs from elements named "Media" and from any element whose name
            // starts with "Media" or equals "Enclosure"; the BraraLinDatas layout built in this
            // class writes each item's media URL into an Enclosure element.
            return await Task.Run(() =>
            {
                try
                {
                    var doc = XDocument.Parse(transformedXml);
                    var urls = new List<string>();

                    // Extraire depuis les balises Media
                    var mediaElements = doc.Descendants("Media");
                    foreach (var media in mediaElements)
                    {
                        var url = media.Value?.Trim();
                        // Blank values are skipped, and relative or malformed ones are dropped by
                        // the absolute-URI check.
                        if (!string.IsNullOrWhiteSpace(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                        {
                            urls.Add(url);
                        }
                    }

                    // Extraire aussi depuis les éléments Enclosure et ceux dont le nom commence par Media
                    var enclosureUrls = doc.Descendants()
                        .Where(e => (e.Name.LocalName.StartsWith("Media") || e.Name.LocalName == "Enclosure") && !string.IsNullOrWhiteSpace(e.Value))
                        .Select(e => e.Value.Trim())
                        .Where(url => Uri.IsWellFormedUriString(url, UriKind.Absolute));

                    // A "Media" element also matches this second query, so its URL is added twice;
                    // Distinct below collapses such repeats and keeps first-seen order.
                    urls.AddRange(enclosureUrls);

                    return urls.Distinct().ToArray();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction URLs médias");
                    // Any failure gives an empty array, so a caller cannot tell a parse error from
                    // a document without media.
                    return Array.Empty<string>();
                }
            });
        }

        #region Méthodes privées

        private async Task<List<RssItem>> ExtractItemsAsync(XDocument doc, string feedType, RssMappingModel mapping, int? maxItems = null)
        {
            return await Task.Run(() =>
            {
                var items = new List<RssItem>();

                try
                {
                    // Matching compares lowercased local names across all descendants and ignores
                    // namespaces, so RSS 2.0 items, RSS 1.0 items in their namespace and Atom
                    // entries are all found by name alone.
                    var itemElementName = feedType == "atom" ? "entry" : "item";
                    var itemElements = doc.Descendants()
                        .Where(e => e.Name.LocalName.ToLower() == itemElementName)
                        .ToList();

                    _logger.LogDebug($"[RSS_TRANSFORM] {itemElements.Count} items trouvés");

                    foreach (var itemElement in itemElements)
                    {
                        // An item whose extraction throws comes back null and is skipped, so one
                        // malformed item does not drop the rest.
                        var rssItem = ExtractItem(itemElement, feedType, mapping);
                        if (rssItem != null)
                        {
                            items.Add(rssItem);
                        }
                    }

                    // Limitation intelligente du nombre d'entrées récupérées pour éviter les timeouts
                    if (maxItems.HasValue && maxItems.Value > 0 && items.Count > maxItems.Value)
                    {
                        // Trimming happens only when there are more items than the limit. The list
                        // is then re-sorted newest first, with undated items treated as
                        // DateTime.MinValue and so dropped first. Example: 30 items with MaxItems
                        // 10 keep the 10 latest dates, while 8 items with MaxItems 10 keep all 8
                        // in document order.
                        items = items
                            .OrderByDescending(item => item.PublishDate ?? DateTime.MinValue) // Trier par date décroissante (plus récent en premier)
                            .Take(maxItems.Value) // Prendre les X premières
                            .ToList();

                        // The message reports elements found, which can exceed the items actually
                        // extracted when some came back null.
                        _logger.LogInformation($"[RSS_TRANSFORM] Limitation appliquée - {maxItems.Value} items gardés sur {itemElements.Count} trouvés");
                    }

                    // Log de l'échantillon transformé
                    if (items.Any())
                    {
                        // The sample only feeds the debug log, with the title cut to 50
                        // characters.
                        var sample = items.First();
                        _logger.LogDebug($"[RSS_TRANSFORM] Échantillon transformé - " +
                            $"Title: {sample.Title?.Substring(0, Math.Min(50, sample.Title.Length))}..., " +
                            $"Description: {(string.IsNullOrEmpty(sample.Description) ? "VIDE" : "OK")}");
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is logged and the items gathered so far are still
                    // returned, so the caller gets a shorter list rather than an error.
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction des items");
                }

                return items;
            });
        }

        private RssItem ExtractItem(XElement itemElement, string feedType, RssMappingModel mapping)
        {
            // Whichever path fills the fields, ExtractAdditionalMedia then appends media:content
            // and enclosure entries; any exception turns the whole item into null.
            try
            {
                var rssItem = new RssItem();

                // Essayer d'abord avec le mapping personnalisé si disponible
                if (mapping?.IsValid == true)
                {
                    _logger.LogDebug($"[RSS_TRANSFORM] Extraction avec mapping - Element: {itemElement.Name.ToString()}, Title mapping: {mapping.Title}");
                    _logger.LogDebug($"[RSS_TRANSFORM] Mapping complet - Title: '{mapping.Title}', Description: '{mapping.Description}', " +
                        $"Link: '{mapping.Link}', Category: '{mapping.Category}', PubDate: '{mapping.PubDate}', Rights: '{mapping.Rights}'");
                    // Each field is resolved on its own through its mapping expression, and an
                    // empty expression yields null for that field; Author is not filled on this
                    // path.
                    rssItem.Title = ExtractFieldWithMapping(itemElement, mapping.Title);
                    rssItem.Description = ExtractFieldWithMapping(itemElement, mapping.Description);
                    rssItem.Link = ExtractFieldWithMapping(itemElement, mapping.Link);
                    rssItem.Category = ExtractFieldWithMapping(itemElement, mapping.Category);
                    rssItem.Rights = ExtractFieldWithMapping(itemElement, mapping.Rights);

                    // Extraction et conversion du pubDate avec mapping personnalisé
                    var pubDateRaw = ExtractFieldWithMapping(itemElement, mapping.PubDate);
                    // The mapped date string goes through the same parser as the default path; an
                    // unparseable value leaves PublishDate null and logs a warning.
                    rssItem.PublishDate = ParseDate(pubDateRaw);

                    // Ajouter l'enclosure si présente
                    var enclosureUrl = ExtractFieldWithMapping(itemElement, mapping.Enclosure);
                    if (!string.IsNullOrWhiteSpace(enclosureUrl))
                    {
                        // The mapped enclosure becomes the item's first media entry and carries
                        // only a URL, so its Type is null; GenerateBraraLinXmlAsync treats an
                        // untyped entry as an image candidate.
                        rssItem.Media.Add(new MediaItem { Url = enclosureUrl });
                    }
                }
                else
                {
                    // Fallback sur l'extraction par défaut
                    rssItem = ExtractItemDefault(itemElement, feedType);
                }

                // Extraire les médias supplémentaires (pas de médias par défaut vides)
                ExtractAdditionalMedia(itemElement, rssItem);

                return rssItem;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction item");
                return null;
            }
        }

        /// <summary>
        /// Resolves one mapping expression against a single item element. Prefixes are checked in
        /// order: dc:, media:, content:, then any "@", then a plain child name. Only direct
        /// children of the item are consulted.
        /// </summary>
        private string ExtractFieldWithMapping(XElement item, string mapping)
        {
            if (string.IsNullOrWhiteSpace(mapping))
                return null;

            try
            {
                // Gérer les champs Dublin Core (dc:date, dc:creator, dc:subject, etc.)
                if (mapping.StartsWith("dc:"))
                {
                    // "dc:creator" becomes the child named creator in the Dublin Core namespace;
                    // the prefix in the mapping string is matched literally, whatever prefix the
                    // feed itself binds.
                    var dcField = mapping.Substring(3);
                    var element = item.Element(DublinCore + dcField);
                    var value = element?.Value;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        _logger.LogTrace($"[RSS_TRANSFORM] Dublin Core '{mapping}' = '{value.Substring(0, Math.Min(50, value.Length))}'...");
                    }
                    // A missing element gives null, while an element that exists but is empty
                    // gives an empty string.
                    return value;
                }

                // Gérer les champs Media RSS (media:content/@url)
                else if (mapping.StartsWith("media:"))
                {
                    var mediaField = mapping.Substring(6);
                    // A "media:content/@url" mapping is caught by this branch first; the part after
                    // "/@" names the attribute to read. Otherwise the element's text is read.
                    var attrIndex = mediaField.IndexOf("/@");
                    if (attrIndex >= 0)
                    {
                        // Example: "media:thumbnail/@url" leaves "thumbnail/@url", where "/@" sits
                        // at index 9, so the element is media:thumbnail and the attribute read is
                        // "url".
                        return item.Element(MediaRss + mediaField.Substring(0, attrIndex))?.Attribute(mediaField.Substring(attrIndex + 2))?.Value;
                    }
                    return item.Element(MediaRss + mediaField)?.Value;
                }

                // Gérer les champs Content (content:encoded)
                else if (mapping.StartsWith("content:"))
                {
                    // "content:encoded" becomes the child "encoded" in the Content module
                    // namespace.
                    var contentField = mapping.Substring(8);
                    return item.Element(Content + contentField)?.Value;
                }

                // Gérer les attributs XPath (@url, @href, etc.)
                else if (mapping.Contains("@"))
                {
                    // Any other expression containing "@" resolves only if it equals one of the
                    // fixed patterns ExtractWithXPath knows; anything else yields null.
                    return ExtractWithXPath(item, mapping);
                }

                // Champs standards sans namespace
                else
                {
                    var value = item.Element(mapping)?.Value;

                    // Si pas trouvé sans namespace, essayer avec le namespace RSS 1.0
                    if (value == null)
                    {
                        // A plain name is tried first without a namespace, then in the RSS 1.0
                        // namespace. Only null triggers the fallback, so an empty string found
                        // first is kept.
                        value = item.Element(Rss10 + mapping)?.Value;
                        if (value != null)
                        {
                            _logger.LogDebug($"[RSS_TRANSFORM] Trouvé '{mapping}' dans namespace RSS 1.0");
                        }
                    }

                    return value;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[RSS_TRANSFORM] Erreur extraction champ '{mapping}': {ex.Message}");
                // Lookup errors, such as a mapping expression that is not a valid XML name, are
                // logged and turned into null, so the item still gets its other fields.
                return null;
            }
        }

        /// <summary>
        /// Not a general XPath evaluator: only four exact strings are recognised, compared
        /// character for character, and any other input returns null.
        /// </summary>
        private string ExtractWithXPath(XElement item, string xpath)
        {
            // Implémentation simple pour les attributs @href, @url, etc.
            if (xpath == "link[@rel='alternate']/@href")
            {
                // The <link> lookups match elements without a namespace or in the Atom namespace.
                var link = item.Elements("link").Concat(item.Elements(Atom + "link")).FirstOrDefault(e =>
                    e.Attribute("rel")?.Value == "alternate");
                // The first link with rel="alternate" wins, with links outside any namespace
                // searched before Atom ones.
                return link?.Attribute("href")?.Value;
            }
            else if (xpath == "enclosure/@url")
            {
                // Only an enclosure element without a namespace is considered here.
                return item.Element("enclosure")?.Attribute("url")?.Value;
            }
            else if (xpath == "link[@rel='enclosure']/@href")
            {
                var enclosure = item.Elements("link").Concat(item.Elements(Atom + "link")).FirstOrDefault(e =>
                    e.Attribute("rel")?.Value == "enclosure");
                return enclosure?.Attribute("href")?.Value;
            }
            else if (xpath == "category/@term")
            {
                // A category without a namespace is preferred over an Atom category, and only its
                // term attribute is returned.
                return (item.Element("category") ?? item.Element(Atom + "category"))?.Attribute("term")?.Value;
            }

            return null;
        }

        private RssItem ExtractItemDefault(XElement item, string feedType)
        {
            // Extraction par défaut selon le type de flux
            var rssItem = new RssItem();

            if (feedType == "atom")
            {
                // Atom fields are read from the Atom namespace first and from elements without a
                // namespace second; summary, not content, supplies the description.
                rssItem.Title = item.Element(Atom + "title")?.Value ??
                               item.Element("title")?.Value;
                rssItem.Description = item.Element(Atom + "summary")?.Value ??
                                    item.Element("summary")?.Value;
                // The link prefers rel="alternate"; without one, the href of the first Atom link
                // is used whatever its rel.
                rssItem.Link = item.Elements(Atom + "link")
                    .FirstOrDefault(e => e.Attribute("rel")?.Value == "alternate")
                    ?.Attribute("href")?.Value ??
                    item.Element(Atom + "link")?.Attribute("href")?.Value;
                // The entry's updated timestamp serves as the publish date.
                rssItem.PublishDate = ParseDate(item.Element(Atom + "updated")?.Value ??
                                              item.Element("updated")?.Value);
                // Only Atom-namespaced category terms are read; Author and Rights stay unset for
                // Atom entries.
                rssItem.Category = item.Element(Atom + "category")?.Attribute("term")?.Value;
            }
            else
            {
                // RSS 1.0, RSS 2.0 - STRATÉGIE COMPLÈTE AVEC TOUS LES NAMESPACES
                rssItem.Title = item.Element("title")?.Value ??
                               item.Element(Rss10 + "title")?.Value;

                // Récupérer la description depuis plusieurs sources et namespaces
                var descriptionFromDesc = item.Element("description")?.Value ??
                                         item.Element(Rss10 + "description")?.Value ??
                                         item.Element(DublinCore + "description")?.Value;

                // Priorité à content:encoded si la description est vide ou plus courte
                var contentEncoded = item.Element(Content + "encoded")?.Value;

                // Example: a 120-character description and an 800-character content:encoded give
                // the encoded body, while a description at least as long as the encoded content is
                // kept.
                if (!string.IsNullOrWhiteSpace(contentEncoded))
                {
                    // Si pas de description standard OU content:encoded plus longue, utiliser content:encoded
                    if (string.IsNullOrWhiteSpace(descriptionFromDesc) ||
                        contentEncoded.Length > descriptionFromDesc.Length)
                    {
                        _logger.LogDebug($"[RSS_TRANSFORM] Utilisation de content:encoded ({contentEncoded.Length} caractères) au lieu de description ({descriptionFromDesc?.Length ?? 0} caractères)");
                        rssItem.Description = contentEncoded;
                    }
                    else
                    {
                        rssItem.Description = descriptionFromDesc ?? contentEncoded;
                    }
                }
                else
                {
                    rssItem.Description = descriptionFromDesc;
                }

                // The RSS link is taken from the element text, not from an href attribute.
                rssItem.Link = item.Element("link")?.Value ??
                              item.Element(Rss10 + "link")?.Value;
                // pubDate is preferred, then dc:date, the usual date field in RSS 1.0 feeds.
                rssItem.PublishDate = ParseDate(item.Element("pubDate")?.Value ??
                                               item.Element(DublinCore + "date")?.Value);
                rssItem.Category = item.Element("category")?.Value ??
                                  item.Element(DublinCore + "subject")?.Value;
                // author falls back to dc:creator; Rights is never set on this default path.
                rssItem.Author = item.Element("author")?.Value ??
                                item.Element(DublinCore + "creator")?.Value;
            }

            return rssItem;
        }

        /// <summary>
        /// Appends to whatever media the item already holds, so an enclosure from the mapping stays
        /// first.
        /// </summary>
        private void ExtractAdditionalMedia(XElement item, RssItem rssItem)
        {
            // Extraire enclosure supplémentaires (Media RSS)
            var mediaContent = item.Elements(MediaRss + "content");
            foreach (var media in mediaContent)
            {
                // Numeric attributes that are missing or unparseable become null instead of
                // failing the item.
                var mediaItem = new MediaItem
                {
                    Url = media.Attribute("url")?.Value,
                    Type = media.Attribute("type")?.Value,
                    Size = long.TryParse(media.Attribute("fileSize")?.Value, out var size) ? size : null,
                    Width = int.TryParse(media.Attribute("width")?.Value, out var width) ? width : null,
                    Height = int.TryParse(media.Attribute("height")?.Value, out var height) ? height : null
                };

                // media:content entries without a url are dropped.
                if (!string.IsNullOrWhiteSpace(mediaItem.Url))
                {
                    rssItem.Media.Add(mediaItem);
                }
            }

            // Extraire des enclosures standard (sans doublons)
            var enclosures = item.Elements("enclosure");
            foreach (var enclosure in enclosures)
            {
                var url = enclosure.Attribute("url")?.Value;
                // An enclosure is skipped when an entry with the same URL is already present,
                // whether it came from media:content or from the mapping.
                if (!string.IsNullOrWhiteSpace(url) &&
                    !rssItem.Media.Any(m => m.Url == url))
                {
                    // Standard RSS enclosures give their byte size in "length", which fills Size
                    // here.
                    rssItem.Media.Add(new MediaItem
                    {
                        Url = url,
                        Type = enclosure.Attribute("type")?.Value,
                        Size = long.TryParse(enclosure.Attribute("length")?.Value, out var size) ? size : null
                    });
                }
            }
        }

        /// <summary>
        /// Builds the document by string concatenation in a fixed element order. Every item gets
        /// all seven elements, written empty when a value is missing, so consumers can rely on
        /// their presence.
        /// </summary>
        private async Task<string> GenerateBraraLinXmlAsync(List<RssItem> items, TransformOptions options)
        {
            return await Task.Run(() =>
            {
                _logger.LogInformation($"[RSS_TRANSFORM] Génération XML BraraLinDatas pour {items.Count} items");

                var sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sb.AppendLine("<BraraLinDatas>");
                sb.AppendLine("  <Items>");

                foreach (var item in items)
                {
                    sb.AppendLine("    <Item>");
                    // Text values pass through XmlEncode, so markup inside descriptions is escaped
                    // rather than embedded as elements.
                    sb.AppendLine($"      <Title>{XmlEncode(item.Title)}</Title>");
                    sb.AppendLine($"      <Description>{XmlEncode(item.Description)}</Description>");
                    sb.AppendLine($"      <Category>{XmlEncode(item.Category)}</Category>");
                    sb.AppendLine($"      <Link>{XmlEncode(item.Link)}</Link>");

                    // Enclosure principale (première image trouvée)
                    var primaryMedia = item.Media.FirstOrDefault(m => m.Type?.StartsWith("image/") == true || string.IsNullOrEmpty(m.Type))
                                      ?? item.Media.FirstOrDefault();
                    var enclosureUrl = primaryMedia?.Url ?? "";
                    sb.AppendLine($"      <Enclosure>{XmlEncode(enclosureUrl)}</Enclosure>");

                    // PubDate au format RFC 2822 (format BraraLin attendu : "Thu, 24 Aug 2023 12:26:00 GMT")
                    var pubDateStr = "";
                    // The DateTime is formatted as stored, with a literal "GMT" suffix and
                    // invariant culture, so English day and month names are written whatever the
                    // server culture; no time-zone conversion happens here.
                    if (item.PublishDate.HasValue)
                    {
                        // Format RFC 2822 standard attendu par BraraLin
                        pubDateStr = item.PublishDate.Value.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // The formatted date contains no markup characters, so it is written without
                    // XmlEncode, and a missing date leaves the element empty.
                    sb.AppendLine($"      <PubDate>{pubDateStr}</PubDate>");

                    sb.AppendLine($"      <Rights>{XmlEncode(item.Rights)}</Rights>");

                    sb.AppendLine("    </Item>");
                }

                sb.AppendLine("  </Items>");
                sb.AppendLine("</BraraLinDatas>");

                var result = sb.ToString();
                _logger.LogInformation($"[RSS_TRANSFORM] XML généré: {result.Length} caractères");
                // The debug preview is capped at 500 characters.
                _logger.LogDebug($"[RSS_TRANSFORM] Aperçu XML: {result.Substring(0, Math.Min(500, result.Length))}...");

                return result;
            });
        }

        private async Task<string> GenerateJsonAsync(List<RssItem> items)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Property names are lowercase through the anonymous types. Media entries
                    // carry only url, type and size, so width and height do not appear in the
                    // JSON.
                    var jsonData = items.Select(item => new
                    {
                        title = item.Title,
                        description = item.Description,
                        link = item.Link,
                        pubDate = item.PublishDate?.ToString("yyyy-MM-dd HH:mm:ss"), // JSON plus propre
                        category = item.Category,
                        author = item.Author,
                        rights = item.Rights,
                        media = item.Media.Select(m => new
                        {
                            url = m.Url,
                            type = m.Type,
                            size = m.Size
                        })
                    });

                    return System.Text.Json.JsonSerializer.Serialize(jsonData, new System.Text.Json.JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur génération JSON");
                    // A serialization failure yields "[]", an empty JSON array, instead of an
                    // exception.
                    return "[]";
                }
            });
        }

        /// <summary>
        /// Flattens media in item order; Distinct with the URL comparer keeps the first entry for
        /// each URL, so the kept Type and Size come from the earliest item.
        /// </summary>
        private List<MediaItem> ExtractMediaItems(List<RssItem> items)
        {
            var allMedia = new List<MediaItem>();

            foreach (var item in items)
            {
                allMedia.AddRange(item.Media);
            }

            // Dédupliquer par URL
            return allMedia
                .Distinct(new MediaItemComparer())
                .ToList();
        }

        /// <summary>
        /// The first encoding="..." found anywhere in the text wins, normally the one in the XML
        /// declaration; with no match "UTF-8" is reported. Only the declared label is returned,
        /// since the string is already decoded.
        /// </summary>
        private string DetectEncoding(string xml)
        {
            try
            {
                var match = Regex.Match(xml, @"encoding\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);
                return match.Success ? match.Groups[1].Value : "UTF-8";
            }
            catch
            {
                return "UTF-8";
            }
        }

        /// <summary>
        /// Parsing is delegated to RssDateParser. A warning is logged only when non-blank input
        /// yields no date, so items that simply lack a date stay quiet.
        /// </summary>
        private DateTime? ParseDate(string dateStr)
        {
            // Utiliser le nouveau service centralisé
            var result = Common.Services.Implementations.RSS.RssDateParser.ParseDate(dateStr);

            // Log pour le débogage si échec
            if (result == null && !string.IsNullOrWhiteSpace(dateStr))
            {
                _logger.LogWarning($"[RSS_TRANSFORM] Impossible de parser la date: '{dateStr}'");
            }

            return result;
        }

        /// <summary>
        /// '&amp;' is replaced first so the entities added by later replacements are not escaped
        /// again. Example: "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c", and null or empty
        /// input becomes an empty string.
        /// </summary>
        private string XmlEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return text.Replace("&", "&amp;")
                      .Replace("<", "&lt;")
                      .Replace(">", "&gt;")
                      .Replace("\"", "&quot;")
                      .Replace("'", "&apos;");
        }

        #endregion

        #region Classes utilitaires

        /// <summary>
        /// Equality is by Url alone, using ordinal string comparison. Two entries with null URLs
        /// compare equal and hash to 0, and Type, Size and dimensions are ignored.
        /// </summary>
        private class MediaItemComparer : IEqualityComparer<MediaItem>
        {
            public bool Equals(MediaItem x, MediaItem y) => x?.Url == y?.Url;
            public int GetHashCode(MediaItem obj) => obj?.Url?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
