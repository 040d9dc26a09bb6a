/*
 * Wraps a repository for two families of map box records, mapBoxItem and mapBoxMTItem, with the
 * same five operations for each: list by a parameter string, find by counter, insert, update and
 * delete. Every method catches any exception, logs it and returns a neutral value instead: an
 * empty list, null, 0 or false. Callers therefore never see repository errors and must check the
 * return values. Create fills asked and last with local time when they still hold
 * DateTime.MinValue. Update always stamps last with the current time before handing the item to
 * the repository.
 */
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.DatabasesDevices.Interfaces;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations;

public class MapBoxService : IMapBoxService
{
    /// <summary>
    /// The one repository behind both record families; every read and write in this class goes
    /// through it.
    /// </summary>
    private readonly IMapBoxRepository _mapBoxRepository;
    private readonly ILogger<MapBoxService> _logger;

    public MapBoxService(
        IMapBoxRepository mapBoxRepository,
        ILogger<MapBoxService> logger)
    {
        // Missing dependencies fail at construction, so no method below needs its own null check.
        _mapBoxRepository = mapBoxRepository ?? throw new ArgumentNullException(nameof(mapBoxRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<List<mapBoxItem>> GetMapBoxItemsAsync(string param)
    {
        try
        {
            // The parameter is passed through unchanged; on error the empty list from the catch
            // looks the same as a query with no rows, and only the log tells them apart.
            var items = await _mapBoxRepository.GetMapboxItemsAsync(param);
            return items;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving MapBox items: {Message}", ex.Message);
            return new List<mapBoxItem>();
        }
    }

    public async Task<mapBoxItem?> GetMapBoxItemByIdAsync(int id)
    {
        try
        {
            // Asks the repository for the list it returns for an empty parameter, then picks the
            // first item whose counter equals id in memory; no match or an error gives null.
            var allItems = await _mapBoxRepository.GetMapboxItemsAsync(string.Empty);
            return allItems.FirstOrDefault(item => item.counter == id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving MapBox item by ID {Id}: {Message}", id, ex.Message);
            return null;
        }
    }

    public async Task<int> CreateMapBoxItemAsync(mapBoxItem item)
    {
        try
        {
            // This throw happens inside the try, so a null item is caught below and comes back as
            // 0 with a log entry rather than as an exception.
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // S'assurer que les dates sont correctes
            if (item.asked == DateTime.MinValue)
            {
                item.asked = DateTime.Now;
            }
            if (item.last == DateTime.MinValue)
            {
                item.last = DateTime.Now;
            }


            // The repository's id is returned as is; 0 is also what the catch returns, so callers
            // read 0 as failure.
            var newId = await _mapBoxRepository.InsertMapboxItemAsync(item);
            return newId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating MapBox item: {Message}", ex.Message);
            return 0;
        }
    }

    public async Task<bool> UpdateMapBoxItemAsync(mapBoxItem item)
    {
        try
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Mettre à jour la date de dernière utilisation
            item.last = DateTime.Now;

            // last was overwritten just before this call even if the caller had set it, and the
            // caller's own instance keeps that new value.
            var result = await _mapBoxRepository.UpdateMapboxItemAsync(item);
            return result;
        }
        catch (Exception ex)
        {
            // item?.counter is needed because the caught exception may be the
            // ArgumentNullException for a null item.
            _logger.LogError(ex, "Error updating MapBox item {Id}: {Message}", item?.counter, ex.Message);
            return false;
        }
    }

    public async Task<bool> DeleteMapBoxItemAsync(int id)
    {
        try
        {
            // False comes back both when the repository reports no delete and when it throws.
            var result = await _mapBoxRepository.DeleteMapboxItemAsync(id);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting MapBox item {Id}: {Message}", id, ex.Message);
            return false;
        }
    }

    // === MAPBOXMT METHODS ===

    public async Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string param)
    {
        // The MT methods mirror the mapBoxItem ones one for one, using the MT repository calls and
        // the same fallbacks.
        try
        {
            var items = await _mapBoxRepository.GetMapBoxMTItemsAsync(param);
            return items;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving MapBoxMT items: {Message}", ex.Message);
            return new List<mapBoxMTItem>();
        }
    }

    public async Task<mapBoxMTItem?> GetMapBoxMTItemByIdAsync(int id)
    {
        try
        {
            // Same in-memory lookup on counter as for mapBoxItem, over the list returned for an
            // empty parameter.
            var allItems = await _mapBoxRepository.GetMapBoxMTItemsAsync(string.Empty);
            return allItems.FirstOrDefault(item => item.counter == id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving MapBoxMT item by ID {Id}: {Message}", id, ex.Message);
            return null;
        }
    }

    public async Task<int> CreateMapBoxMTItemAsync(mapBoxMTItem item)
    {
        try
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // S'assurer que les dates sont correctes
            if (item.asked == DateTime.MinValue)
            {
                item.asked = DateTime.Now;
            }
            if (item.last == DateTime.MinValue)
            {
                item.last = DateTime.Now;
            }

            // As with mapBoxItem, 0 is both a possible repository answer and the failure signal.
            var newId = await _mapBoxRepository.InsertMapBoxMTItemAsync(item);
            return newId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating MapBoxMT item: {Message}", ex.Message);
            return 0;
        }
    }

    public async Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item)
    {
        try
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Mettre à jour la date de dernière utilisation
            item.last = DateTime.Now;

            // last is stamped with the current time before this call; a null item never reaches it
            // and yields false through the catch.
            var result = await _mapBoxRepository.UpdateMapBoxMTItemAsync(item);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating MapBoxMT item {Id}: {Message}", item?.counter, ex.Message);
            return false;
        }
    }

    public async Task<bool> DeleteMapBoxMTItemAsync(int id)
    {
        try
        {
            var result = await _mapBoxRepository.DeleteMapBoxMTItemAsync(id);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting MapBoxMT item {Id}: {Message}", id, ex.Message);
            return false;
        }
    }
}
