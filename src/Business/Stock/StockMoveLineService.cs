/*
 * Derives stock quantities from move lines instead of stored quants. Each line adds its quantity
 * to its destination location and removes it from its source. Lines picks the lines of one
 * application, narrowed to a list of object ids when one is given. Tracing sums the signed amounts
 * per object and location. The public methods return those sums for one object, as a page grouped
 * by object through StockQuantService.ByObject, or as a per-object tree of the lines touching one
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.Models.StockMoveLine
{
    public class StockMoveLineQueryModel : PaginationRequest
    {
        public List<string> ObjectIds { get; set; }
        public Guid? LocationId { get; set; }
    }

    /// <summary>
    /// One object's net quantity in a location, with the lines behind it in date order.
    /// </summary>
    public class StockMoveLineTreeModel
    {
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public List<Entities.StockMoveLine> Children { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.StockMoveLine
{
    public interface IStockMoveLineService
    {
        Task<List<StockQuantStatisticsDetailsModel>> GetTracingQuantByObject(Guid applicationId, Guid id);
        Task<Pagination<StockQuantStatisticsByObjectModel>> GetTracingQuantOfListObject(Guid applicationId, StockMoveLineQueryModel query);
    }

    public interface IStockMoveLineRepository
    {
        Task<List<StockMoveLineTreeModel>> GetListTreeInLocation(Guid applicationId, StockMoveLineQueryModel query);
    }

    public class StockMoveLineService : IStockMoveLineService, IStockMoveLineRepository
    {
        private readonly StockDbContext _db;

        public StockMoveLineService(StockDbContext db)
        {
            _db = db;
        }

        private IQueryable<Entities.StockMoveLine> Lines(Guid applicationId, List<string> objectIds)
        {
            var lines = _db.StockMoveLines.Where(x => x.ApplicationId == applicationId);
            // A null or empty list means every object of the application.
            return objectIds?.Count > 0 ? lines.Where(x => objectIds.Contains(x.ObjectId)) : lines;
        }

        // The quantity of an object in a location: its lines into it less its lines out of it.
        private async Task<List<StockQuantStatisticsDetailsModel>> Tracing(Guid applicationId, List<string> objectIds, Guid? locationId)
        {
            // All matching lines are loaded first; the location filter and the sums run in memory.
            var lines = await Lines(applicationId, objectIds).ToListAsync();
            // Each line yields up to two entries, +Quantity at LocationDestId and -Quantity at
            // LocationId, and a null end yields none. E.g. 10 of A received into L1 and 3 of A
            // moved from L1 to L2 give (A,L1)=10-3=7 and (A,L2)=3.
            return lines.Where(x => x.LocationDestId != null).Select(x => (x.ObjectId, LocationId: x.LocationDestId.Value, x.Quantity))
                .Concat(lines.Where(x => x.LocationId != null).Select(x => (x.ObjectId, LocationId: x.LocationId.Value, Quantity: -x.Quantity)))
                .Where(x => locationId == null || x.LocationId == locationId)
                .GroupBy(x => (x.ObjectId, x.LocationId))
                .Select(x => new StockQuantStatisticsDetailsModel { ObjectId = x.Key.ObjectId, LocationId = x.Key.LocationId, Quantity = x.Sum(d => d.Quantity) })
                .OrderBy(x => x.ObjectId)
                .ToList();
        }

        public Task<List<StockQuantStatisticsDetailsModel>> GetTracingQuantByObject(Guid applicationId, Guid id) =>
            Tracing(applicationId, new List<string> { id.ToString() }, null);

        public async Task<Pagination<StockQuantStatisticsByObjectModel>> GetTracingQuantOfListObject(Guid applicationId, StockMoveLineQueryModel query) =>
            StockQuantService.ByObject(await Tracing(applicationId, query.ObjectIds, query.LocationId), query);

        public async Task<List<StockMoveLineTreeModel>> GetListTreeInLocation(Guid applicationId, StockMoveLineQueryModel query)
        {
            // A line counts when either end is the location; with a null LocationId this picks
            // lines with a null source or destination.
            var lines = await Lines(applicationId, query.ObjectIds)
                .Where(x => x.LocationId == query.LocationId || x.LocationDestId == query.LocationId)
                .OrderBy(x => x.Date)
                .ToListAsync();
            return lines.GroupBy(x => x.ObjectId).Select(x => new StockMoveLineTreeModel
            {
                ObjectId = x.Key,
                Quantity = x.Sum(d => (d.LocationDestId == query.LocationId ? d.Quantity : 0) - (d.LocationId == query.LocationId ? d.Quantity : 0)),
                Children = x.ToList(),
            }).ToList();
        }
    }
}
