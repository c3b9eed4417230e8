/*
 * Keeps product packagings per application: a filtered, newest-first page, a lookup by id, a save
 * that either inserts or updates, and a bulk delete. Every query is scoped by ApplicationId, so an
 * id belonging to another application behaves as if it did not exist. The service takes and
 * returns the entity itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.Models.Stock
{
    public class ProductPackagingQueryModel : PaginationRequest
    {
        public string ObjectId { get; set; }
        public string Name { get; set; }
    }

    public class ProductPackagingRequestModel
    {
        public string Name { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public string Barcode { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.ProductPackaging
{
    public interface IProductPackagingService
    {
        Task<Pagination<Entities.ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel query);
        Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid id);
        Task<Entities.ProductPackaging> SaveAsync(Guid applicationId, Entities.ProductPackaging entity, Guid userId);
        Task<List<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] ids);
    }

    public class ProductPackagingService : IProductPackagingService
    {
        private readonly StockDbContext _db;

        public ProductPackagingService(StockDbContext db)
        {
            _db = db;
        }

        public Task<Pagination<Entities.ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel query)
        {
            var items = _db.ProductPackagings.Where(x => x.ApplicationId == applicationId);
            // ObjectId is matched exactly and Name as a substring; a null or empty value leaves
            // that filter off.
            if (!string.IsNullOrEmpty(query.ObjectId))
                items = items.Where(x => x.ObjectId == query.ObjectId);
            if (!string.IsNullOrEmpty(query.Name))
                items = items.Where(x => x.Name.Contains(query.Name));
            // Sorting comes before paging so every page follows the same newest-first order.
            return Task.FromResult(items.OrderByDescending(x => x.CreatedDate).ToPagination(query));
        }

        public Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid id) =>
            _db.ProductPackagings.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);

        public async Task<Entities.ProductPackaging> SaveAsync(Guid applicationId, Entities.ProductPackaging entity, Guid userId)
        {
            var item = entity;
            // An empty id means a new row: the entity is stamped and added, and the passed entity
            // is what the method returns.
            if (entity.Id == Guid.Empty)
            {
                _db.Add(StockRules.Stamp(entity, applicationId, userId));
            }
            else
            {
                // Only the four fields below are copied onto the tracked row; any other value in
                // the passed entity is ignored.
                item = await FindAsync(applicationId, entity.Id) ?? throw new ArgumentException("ProductPackagingNotFound");
                item.Name = entity.Name;
                item.ObjectId = entity.ObjectId;
                item.Quantity = entity.Quantity;
                item.Barcode = entity.Barcode;
            }
            await _db.SaveChangesAsync();
            return item;
        }

        public async Task<List<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] ids)
        {
            // Ids not found in this application are skipped without error, so the result may be
            // shorter than ids; an empty array deletes nothing.
            var items = await _db.ProductPackagings.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).ToListAsync();
            _db.RemoveRange(items);
            await _db.SaveChangesAsync();
            return items;
        }
    }
}
