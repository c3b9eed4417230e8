/*
 * Stores stock moves per application: filtered pages, lookup, insert-or-update of one move, bulk
 * delete and inventory adjustment. CreateInventoryAdjustment compares counted quantities with the
 * stored quant for the location. It creates one move per difference and passes each to
 * StockRules.DoneMove at once. StockInventoryServiceV2 calls it when a draft inventory is
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    public class StockMoveQueryModel : PaginationRequest
    {
        public Guid? PickingId { get; set; }
        public string ObjectId { get; set; }
        public StockStateEnum? State { get; set; }
    }

    /// <summary>
    /// Both locations are optional; CreateInventoryAdjustment builds moves with no source to bring
    /// stock in and with no destination to take it out.
    /// </summary>
    public class StockMoveRequestModel
    {
        public Guid Id { get; set; }
        public Guid? PickingId { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
    }

    public class CreateInventoryAdjustmentModel
    {
        public Guid LocationId { get; set; }
        public List<StockInventoryLine> Items { get; set; } = new();
    }

    public class DeleteStockMoveRequestModel
    {
        public Guid[] DeleteIds { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
    public interface IStockMoveService
    {
        Task<Pagination<Entities.StockMove>> GetFilterAsync(Guid applicationId, StockMoveQueryModel query);
        Task<Entities.StockMove> FindAsync(Guid applicationId, Guid id);
        Task<Entities.StockMove> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid userId);
        Task<List<Entities.StockMove>> CreateInventoryAdjustment(Guid applicationId, CreateInventoryAdjustmentModel model, Guid userId);
        Task<List<Entities.StockMove>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel model);
    }

    public class StockMoveService : IStockMoveService
    {
        private readonly StockDbContext _db;

        public StockMoveService(StockDbContext db)
        {
            _db = db;
        }

        public Task<Pagination<Entities.StockMove>> GetFilterAsync(Guid applicationId, StockMoveQueryModel query)
        {
            var items = _db.StockMoves.Where(x => x.ApplicationId == applicationId);
            // Each filter applies only when set: PickingId and State when not null, ObjectId when
            // not null or empty.
            if (query.PickingId != null)
                items = items.Where(x => x.PickingId == query.PickingId);
            if (!string.IsNullOrEmpty(query.ObjectId))
                items = items.Where(x => x.ObjectId == query.ObjectId);
            if (query.State != null)
                items = items.Where(x => x.State == query.State);
            return Task.FromResult(items.OrderByDescending(x => x.CreatedDate).ToPagination(query));
        }

        public Task<Entities.StockMove> FindAsync(Guid applicationId, Guid id) =>
            _db.StockMoves.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);

        public async Task<Entities.StockMove> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid userId)
        {
            // Guid.Empty creates and stamps a new move; any other id must exist in this
            // application or an ArgumentException is thrown.
            var move = model.Id == Guid.Empty
                ? _db.Add(StockRules.Stamp(new Entities.StockMove(), applicationId, userId)).Entity
                : await FindAsync(applicationId, model.Id) ?? throw new ArgumentException("StockMoveNotFound");
            // All five fields are overwritten from the model, so a null PickingId or location in
            // the request clears the stored one.
            move.PickingId = model.PickingId;
            move.ObjectId = model.ObjectId;
            move.Quantity = model.Quantity;
            move.LocationId = model.LocationId;
            move.LocationDestId = model.LocationDestId;
            await _db.SaveChangesAsync();
            return move;
        }

        // Each counted quantity that differs from the quant becomes one done move into or out of the location.
        public async Task<List<Entities.StockMove>> CreateInventoryAdjustment(Guid applicationId, CreateInventoryAdjustmentModel model, Guid userId)
        {
            var moves = new List<Entities.StockMove>();
            foreach (var item in model.Items)
            {
                // A missing quant counts as 0 on hand.
                var quant = await _db.StockQuants.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.ObjectId == item.ObjectId && x.LocationId == model.LocationId);
                // E.g. counted 8 against 5 on hand gives +3; counted 2 against 5 gives -3.
                var difference = item.Quantity - (quant?.Quantity ?? 0);
                // Items whose count already matches produce no move, so the returned list may be
                // shorter than Items.
                if (difference == 0)
                    continue;

                // The quantity is stored positive and the sign picks the side: +3 becomes 3 into
                // the location with no source, and -3 becomes 3 out of it with no destination.
                var move = StockRules.Stamp(new Entities.StockMove
                {
                    ObjectId = item.ObjectId,
                    Quantity = Math.Abs(difference),
                    LocationId = difference < 0 ? model.LocationId : null,
                    LocationDestId = difference > 0 ? model.LocationId : null,
                }, applicationId, userId);
                _db.Add(move);
                // The third argument is the one StockPickingService fills from
                // isCreateStockQuantInDestLocation; here it is true.
                await StockRules.DoneMove(_db, move, true, userId);
                moves.Add(move);
            }
            return moves;
        }

        public async Task<List<Entities.StockMove>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel model)
        {
            // Ids missing from this application are skipped without error.
            var items = await _db.StockMoves.Where(x => x.ApplicationId == applicationId && model.DeleteIds.Contains(x.Id)).ToListAsync();
            _db.RemoveRange(items);
            await _db.SaveChangesAsync();
            return items;
        }
    }
}
