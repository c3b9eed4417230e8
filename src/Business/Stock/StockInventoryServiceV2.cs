/*
 * Manages stock inventories, each a location plus a cart of counted lines, with list, find, save,
 * state-change and delete operations scoped to one application. Reads go through the Inventories
 * helper, which adds the application filter and, by default, loads the cart with each inventory.
 * Saving replaces the whole cart with the lines sent in. Confirming a draft hands its cart to
 * IStockMoveService.CreateInventoryAdjustment, which turns the counts into moves, and only then
 * records the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// A null LocationId or State leaves that filter off.
    /// </summary>
    public class StockInventoryQueryModel : PaginationRequest
    {
        public Guid? LocationId { get; set; }
        public StockStateEnum? State { get; set; }
    }

    /// <summary>
    /// An Id of Guid.Empty asks SaveAsync for a new inventory; Cart is the full list of counted
    /// lines and defaults to empty.
    /// </summary>
    public class StockInventoryRequestModelV2
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid LocationId { get; set; }
        public List<StockInventoryLine> Cart { get; set; } = new();
    }

    public class StockInventoryResponseModelV2
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid LocationId { get; set; }
        public StockStateEnum State { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<StockInventoryLine> Cart { get; set; }
    }

    public class DeleteStockInventoryRequestModel
    {
        public Guid[] DeleteIds { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.StockInventory
{
    public interface IStockInventoryServiceV2
    {
        Task<Pagination<StockInventoryResponseModelV2>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel query, RequestUser user);
        Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id, bool includeCart = true);
        Task<StockInventoryResponseModelV2> SaveAsync(Guid applicationId, StockInventoryRequestModelV2 model, Guid userId);
        Task<List<Entities.StockInventory>> UpdateState(Guid applicationId, List<Guid> ids, StockStateEnum state, Guid userId);
        Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id);
        Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel model);
    }

    public class StockInventoryServiceV2 : IStockInventoryServiceV2
    {
        private readonly StockDbContext _db;
        private readonly IStockMoveService _stockMoveService;

        public StockInventoryServiceV2(StockDbContext db, IStockMoveService stockMoveService)
        {
            _db = db;
            _stockMoveService = stockMoveService;
        }

        /// <summary>
        /// With includeCart false the lines are not loaded, which FindAsync allows for callers
        /// needing only the header; the application filter applies either way.
        /// </summary>
        private IQueryable<Entities.StockInventory> Inventories(Guid applicationId, bool includeCart = true) =>
            (includeCart ? _db.StockInventories.Include(x => x.Cart) : _db.StockInventories.AsQueryable()).Where(x => x.ApplicationId == applicationId);

        private static StockInventoryResponseModelV2 ToResponse(Entities.StockInventory inventory) =>
            AutoMapperUtils.AutoMap<Entities.StockInventory, StockInventoryResponseModelV2>(inventory);

        public Task<Pagination<StockInventoryResponseModelV2>> GetFilterAsync(Guid applicationId, StockInventoryQueryModel query, RequestUser user)
        {
            var items = Inventories(applicationId);
            if (query.LocationId != null)
                items = items.Where(x => x.LocationId == query.LocationId);
            if (query.State != null)
                items = items.Where(x => x.State == query.State);
            // Carts are loaded here, and each inventory on the newest-first page is mapped by
            // ToResponse.
            return Task.FromResult(items.OrderByDescending(x => x.CreatedDate).ToPagination(query, ToResponse));
        }

        public async Task<StockInventoryResponseModelV2> FindAsync(Guid applicationId, Guid id, bool includeCart = true)
        {
            var inventory = await Inventories(applicationId, includeCart).FirstOrDefaultAsync(x => x.Id == id);
            // Null for an unknown id or one of another application.
            return inventory == null ? null : ToResponse(inventory);
        }

        public async Task<StockInventoryResponseModelV2> SaveAsync(Guid applicationId, StockInventoryRequestModelV2 model, Guid userId)
        {
            Entities.StockInventory inventory;
            if (model.Id == Guid.Empty)
            {
                // The tracked Entity of the new entry is kept, so the assignments below fill the
                // object that will be inserted.
                inventory = _db.Add(StockRules.Stamp(new Entities.StockInventory(), applicationId, userId)).Entity;
            }
            else
            {
                inventory = await Inventories(applicationId).FirstOrDefaultAsync(x => x.Id == model.Id) ?? throw new ArgumentException("StockInventoryNotFound");
                // The existing lines are marked for removal because the cart is rebuilt wholly
                // from the model; saving with an empty cart therefore clears it.
                _db.RemoveRange(inventory.Cart);
            }

            inventory.Name = model.Name;
            inventory.LocationId = model.LocationId;
            // Each sent line becomes a new stamped row holding the inventory's id, object and
            // quantity. With 3 lines sent, 3 rows are created whatever the old cart held.
            inventory.Cart = model.Cart.Select(x => _db.Add(StockRules.Stamp(new StockInventoryLine
            {
                InventoryId = inventory.Id,
                ObjectId = x.ObjectId,
                Quantity = x.Quantity,
            }, applicationId, userId)).Entity).ToList();
            // One SaveChangesAsync writes the header, the removed lines and the new lines
            // together.
            await _db.SaveChangesAsync();
            return ToResponse(inventory);
        }

        // Confirming a draft inventory adjusts the stock of its location to its cart.
        public async Task<List<Entities.StockInventory>> UpdateState(Guid applicationId, List<Guid> ids, StockStateEnum state, Guid userId)
        {
            // Unknown ids and those of other applications are skipped; the carts are loaded
            // because the adjustment needs them.
            var inventories = await Inventories(applicationId).Where(x => ids.Contains(x.Id)).ToListAsync();
            foreach (var inventory in inventories)
            {
                // Only a Draft inventory moving to CONFIRMED creates the adjustment. Confirming it
                // a second time, or moving to any other state, only changes State.
                if (state == StockStateEnum.CONFIRMED && inventory.State == StockStateEnum.Draft)
                    await _stockMoveService.CreateInventoryAdjustment(applicationId, new CreateInventoryAdjustmentModel { LocationId = inventory.LocationId, Items = inventory.Cart }, userId);
                // The state is set after the adjustment call, for every listed inventory whatever
                // the transition.
                inventory.State = state;
            }
            await _db.SaveChangesAsync();
            return inventories;
        }

        /// <summary>
        /// Deletes through DeleteManyAsync with a single id and throws when nothing was removed.
        /// </summary>
        public async Task<Entities.StockInventory> DeleteAsync(Guid applicationId, Guid id) =>
            (await DeleteManyAsync(applicationId, new DeleteStockInventoryRequestModel { DeleteIds = new[] { id } })).FirstOrDefault()
            ?? throw new ArgumentException("StockInventoryNotFound");

        public async Task<List<Entities.StockInventory>> DeleteManyAsync(Guid applicationId, DeleteStockInventoryRequestModel model)
        {
            // Missing ids are skipped; the returned list holds only what was found and removed.
            var inventories = await Inventories(applicationId).Where(x => model.DeleteIds.Contains(x.Id)).ToListAsync();
            _db.RemoveRange(inventories);
            await _db.SaveChangesAsync();
            return inventories;
        }
    }
}
