/*
 * Stores stock pickings, each a header with a list of moves, scoped to one application. Pickings
 * loads the moves with every picking, and the public reads return StockPickingViewModel through
 * ToView. Saving rebuilds the moves from the request, using the picking's locations where a move
 * leaves its own empty, and refuses a locked picking. Setting Done hands each not-yet-done move to
 * StockRules.DoneMove and stamps DateDone. LockStockPicking locks the newest picking of an origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking.Models
{
    public class StockPickingQueryModel : PaginationRequest
    {
        public string Origin { get; set; }
        public string VoucherType { get; set; }
        public StockStateEnum? State { get; set; }
    }

    /// <summary>
    /// An Id of Guid.Empty creates a picking; Moves is the whole move list and replaces the stored
    /// one.
    /// </summary>
    public class StockPickingRequestModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Origin { get; set; }
        public string VoucherType { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
        public List<StockMoveRequestModel> Moves { get; set; } = new();
    }

    public class StockPickingViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Origin { get; set; }
        public string VoucherType { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
        public StockStateEnum State { get; set; }
        /// <summary>
        /// Set by LockStockPicking; SaveAsync rejects a locked picking.
        /// </summary>
        public bool IsLocked { get; set; }
        /// <summary>
        /// Filled when the picking first reaches Done; PickingOrderService prints CreatedDate when
        /// it is null.
        /// </summary>
        public DateTime? DateDone { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<Entities.StockMove> Moves { get; set; }
    }

    public class DeleteStockPickingRequestModel
    {
        public Guid[] DeleteIds { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Stock.StockPicking
{
    public interface IStockPickingService
    {
        Task<Pagination<StockPickingViewModel>> GetFilterAsync(Guid applicationId, StockPickingQueryModel query, RequestUser user);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id);
        Task<StockPickingViewModel> SaveAsync(Guid applicationId, StockPickingRequestModel model, Guid userId);
        Task<List<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum state, bool isCreateStockQuantInDestLocation, Guid userId);
        Task<StockPickingViewModel> DeleteAsync(Guid applicationId, Guid id);
        Task<List<StockPickingViewModel>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel model);
        Task<StockPickingViewModel> LockStockPicking(Guid applicationId, string origin);
    }

    public class StockPickingService : IStockPickingService
    {
        private readonly StockDbContext _db;

        public StockPickingService(StockDbContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Moves are included here, so every view and every delete carries them.
        /// </summary>
        private IQueryable<Entities.StockPicking> Pickings(Guid applicationId) =>
            _db.StockPickings.Include(x => x.Moves).Where(x => x.ApplicationId == applicationId);

        private static StockPickingViewModel ToView(Entities.StockPicking picking) =>
            AutoMapperUtils.AutoMap<Entities.StockPicking, StockPickingViewModel>(picking);

        public Task<Pagination<StockPickingViewModel>> GetFilterAsync(Guid applicationId, StockPickingQueryModel query, RequestUser user)
        {
            var items = Pickings(applicationId);
            if (!string.IsNullOrEmpty(query.Origin))
                items = items.Where(x => x.Origin == query.Origin);
            if (!string.IsNullOrEmpty(query.VoucherType))
                items = items.Where(x => x.VoucherType.ToUpper() == query.VoucherType.ToUpper());
            if (query.State != null)
                items = items.Where(x => x.State == query.State);
            return Task.FromResult(items.OrderByDescending(x => x.CreatedDate).ToPagination(query, ToView));
        }

        public async Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id)
        {
            var picking = await Pickings(applicationId).FirstOrDefaultAsync(x => x.Id == id);
            // Null for an unknown id or one of another application.
            return picking == null ? null : ToView(picking);
        }

        public async Task<StockPickingViewModel> SaveAsync(Guid applicationId, StockPickingRequestModel model, Guid userId)
        {
            Entities.StockPicking picking;
            if (model.Id == Guid.Empty)
            {
                picking = _db.Add(StockRules.Stamp(new Entities.StockPicking(), applicationId, userId)).Entity;
            }
            else
            {
                // The picking must belong to the application or an ArgumentException is thrown; a
                // locked one is rejected before anything changes.
                picking = await Pickings(applicationId).FirstOrDefaultAsync(x => x.Id == model.Id) ?? throw new ArgumentException("StockPickingNotFound");
                if (picking.IsLocked)
                    throw new ArgumentException("StockPickingLocked");
                // The old moves are dropped and rebuilt from the model, so an update with no moves
                // leaves the picking empty.
                _db.RemoveRange(picking.Moves);
            }

            picking.Name = model.Name;
            picking.Origin = model.Origin;
            picking.VoucherType = model.VoucherType;
            picking.LocationId = model.LocationId;
            picking.LocationDestId = model.LocationDestId;
            picking.Moves = model.Moves.Select(x => _db.Add(StockRules.Stamp(new Entities.StockMove
            {
                PickingId = picking.Id,
                ObjectId = x.ObjectId,
                Quantity = x.Quantity,
                LocationId = x.LocationId ?? model.LocationId,
                LocationDestId = x.LocationDestId ?? model.LocationDestId,
            }, applicationId, userId)).Entity).ToList();
            await _db.SaveChangesAsync();
            return ToView(picking);
        }

        public async Task<List<StockPickingViewModel>> UpdateState(Guid applicationId, IEnumerable<Guid> ids, StockStateEnum state, bool isCreateStockQuantInDestLocation, Guid userId)
        {
            var pickings = await Pickings(applicationId).Where(x => ids.Contains(x.Id)).ToListAsync();
            foreach (var picking in pickings)
            {
                // Only the first transition into Done runs the moves; a picking already Done keeps
                // its DateDone, and other states are set without touching moves.
                if (state == StockStateEnum.Done && picking.State != StockStateEnum.Done)
                {
                    // Moves already Done are skipped, so none goes through DoneMove twice.
                    foreach (var move in picking.Moves.Where(x => x.State != StockStateEnum.Done))
                        await StockRules.DoneMove(_db, move, isCreateStockQuantInDestLocation, userId);
                    picking.DateDone = DateTime.UtcNow;
                }
                picking.State = state;
            }
            await _db.SaveChangesAsync();
            return pickings.Select(ToView).ToList();
        }

        public async Task<StockPickingViewModel> DeleteAsync(Guid applicationId, Guid id) =>
            (await DeleteManyAsync(applicationId, new DeleteStockPickingRequestModel { DeleteIds = new[] { id } })).FirstOrDefault()
            ?? throw new ArgumentException("StockPickingNotFound");

        public async Task<List<StockPickingViewModel>> DeleteManyAsync(Guid applicationId, DeleteStockPickingRequestModel model)
        {
            var pickings = await Pickings(applicationId).Where(x => model.DeleteIds.Contains(x.Id)).ToListAsync();
            _db.RemoveRange(pickings);
            await _db.SaveChangesAsync();
            return pickings.Select(ToView).ToList();
        }

        public async Task<StockPickingViewModel> LockStockPicking(Guid applicationId, string origin)
        {
            // Takes the newest picking by CreatedDate with that origin; none raises an
            // ArgumentException.
            var picking = await Pickings(applicationId).Where(x => x.Origin == origin).OrderByDescending(x => x.CreatedDate).FirstOrDefaultAsync()
                ?? throw new ArgumentException("StockPickingNotFound");
            // In this class only SaveAsync checks the lock; UpdateState and the deletes still act
            // on a locked picking.
            picking.IsLocked = true;
            await _db.SaveChangesAsync();
            return ToView(picking);
        }
    }
}
