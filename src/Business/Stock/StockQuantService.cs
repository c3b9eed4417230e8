/*
 * Reports the stored stock quants of one application: the rows for one object, pages grouped by
 * object or by location, and a total per requested object. Details filters in SQL by object ids
 * and location ids, and all grouping and summing after it runs in memory. ByObject is also used by
 * StockMoveLineService, so quant-based and move-based statistics come out in the same shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockQuant;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.Models.StockQuant
{
    public class StockQuantQueryModel : PaginationRequest
    {
        /// <summary>
        /// A null or empty list leaves that filter off.
        /// </summary>
        public List<string> ObjectIds { get; set; }
        public List<Guid> LocationIds { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    public class StockQuantStatisticsDetailsModel
    {
        public string ObjectId { get; set; }
        public Guid LocationId { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// An object's total across locations, with its per-location rows.
    /// </summary>
    public class StockQuantStatisticsByObjectModel
    {
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public List<StockQuantStatisticsDetailsModel> Details { get; set; }
    }

    /// <summary>
    /// A location's total across objects, with its per-object rows.
    /// </summary>
    public class StockQuantStatisticsByLocationModel
    {
        public Guid LocationId { get; set; }
        public decimal Quantity { get; set; }
        public List<StockQuantStatisticsDetailsModel> Details { get; set; }
    }

    public class StockQuantCountByObjectIdModel
    {
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.StockQuant
{
    public interface IStockQuantService
    {
        Task<List<StockQuantStatisticsDetailsModel>> GetStockQuantByObject(Guid applicationId, string id, StockQuantQueryModel query);
        Task<Pagination<StockQuantStatisticsByObjectModel>> GetStockQuantOfListObject(Guid applicationId, StockQuantQueryModel query);
        Task<Pagination<StockQuantStatisticsByLocationModel>> GetStockQuantOfListLocation(Guid applicationId, StockQuantQueryModel query);
        Task<List<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds);
    }

    public class StockQuantService : IStockQuantService
    {
        private readonly StockDbContext _db;

        public StockQuantService(StockDbContext db)
        {
            _db = db;
        }

        // SQLite cannot sum decimals: the quants are filtered in SQL and added up here.
        private Task<List<StockQuantStatisticsDetailsModel>> Details(Guid applicationId, StockQuantQueryModel query)
        {
            var items = _db.StockQuants.Where(x => x.ApplicationId == applicationId);
            if (query.ObjectIds?.Count > 0)
                items = items.Where(x => query.ObjectIds.Contains(x.ObjectId));
            if (query.LocationIds?.Count > 0)
                items = items.Where(x => query.LocationIds.Contains(x.LocationId));
            // Ordered by ObjectId so the object groups built later follow object order.
            return items.OrderBy(x => x.ObjectId)
                .Select(x => new StockQuantStatisticsDetailsModel { ObjectId = x.ObjectId, LocationId = x.LocationId, Quantity = x.Quantity })
                .ToListAsync();
        }

        internal static Pagination<StockQuantStatisticsByObjectModel> ByObject(IEnumerable<StockQuantStatisticsDetailsModel> details, PaginationRequest query) =>
            details.GroupBy(x => x.ObjectId).AsQueryable().ToPagination(query, x => new StockQuantStatisticsByObjectModel
            {
                ObjectId = x.Key,
                Quantity = x.Sum(d => d.Quantity),
                Details = x.ToList(),
            });

        public Task<List<StockQuantStatisticsDetailsModel>> GetStockQuantByObject(Guid applicationId, string id, StockQuantQueryModel query)
        {
            // Overwrites the caller's ObjectIds with the single id; LocationIds in the query still
            // apply.
            query.ObjectIds = new List<string> { id };
            return Details(applicationId, query);
        }

        public async Task<Pagination<StockQuantStatisticsByObjectModel>> GetStockQuantOfListObject(Guid applicationId, StockQuantQueryModel query) =>
            ByObject(await Details(applicationId, query), query);

        public async Task<Pagination<StockQuantStatisticsByLocationModel>> GetStockQuantOfListLocation(Guid applicationId, StockQuantQueryModel query) =>
            (await Details(applicationId, query)).GroupBy(x => x.LocationId).AsQueryable().ToPagination(query, x => new StockQuantStatisticsByLocationModel
            {
                LocationId = x.Key,
                Quantity = x.Sum(d => d.Quantity),
                Details = x.ToList(),
            });

        public async Task<List<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds)
        {
            var details = await Details(applicationId, new StockQuantQueryModel { ObjectIds = objectIds });
            // Returns one result per requested id in the given order, duplicates included; an id
            // with no quant gets 0, and an empty list gives an empty result.
            return objectIds.Select(id => new StockQuantCountByObjectIdModel
            {
                ObjectId = id,
                Quantity = details.Where(x => x.ObjectId == id).Sum(x => x.Quantity),
            }).ToList();
        }
    }
}
