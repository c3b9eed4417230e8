/*
 * Shared stock-accounting helpers for the services. Stamp fills the id and audit fields of a new
 * entity. DoneMove completes a move: it adjusts the source and destination quants, marks the move
 * done and records a move line, stamping each row it creates.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Stock
{
    // The stock rules that every service shares.
    internal static class StockRules
    {
        /// <summary>
        /// Overwrites Id with a fresh Guid, so call it only on entities not yet saved. It returns
        /// the same instance, so it can wrap a constructor inline.
        /// </summary>
        public static T Stamp<T>(T entity, Guid applicationId, Guid userId) where T : BaseEntity
        {
            entity.Id = Guid.NewGuid();
            entity.ApplicationId = applicationId;
            entity.CreatedBy = userId;
            entity.CreatedDate = DateTime.UtcNow;
            return entity;
        }

        // A move is done: the source quant falls, the destination quant rises (created only when asked),
        // and one move line records it.
        public static async Task DoneMove(StockDbContext db, Entities.StockMove move, bool isCreateStockQuantInDestLocation, Guid userId)
        {
            // This query is deferred and runs once per location lookup below. When LocationId or
            // LocationDestId is null, the comparison matches no quant, so that side is left
            // unchanged.
            var quants = db.StockQuants.Where(x => x.ApplicationId == move.ApplicationId && x.ObjectId == move.ObjectId);
            // With 10 on hand at the source and a move of 3, the source quant drops to 7.
            var source = await quants.FirstOrDefaultAsync(x => x.LocationId == move.LocationId);
            if (source != null)
                source.Quantity -= move.Quantity;

            var dest = await quants.FirstOrDefaultAsync(x => x.LocationId == move.LocationDestId);
            if (dest != null)
                dest.Quantity += move.Quantity;
            else if (move.LocationDestId != null && isCreateStockQuantInDestLocation)
                db.Add(Stamp(new Entities.StockQuant { ObjectId = move.ObjectId, LocationId = move.LocationDestId.Value, Quantity = move.Quantity }, move.ApplicationId, userId));

            move.State = StockStateEnum.Done;
            db.Add(Stamp(new Entities.StockMoveLine
            {
                MoveId = move.Id,
                ObjectId = move.ObjectId,
                Quantity = move.Quantity,
                LocationId = move.LocationId,
                LocationDestId = move.LocationDestId,
                Date = DateTime.UtcNow,
            }, move.ApplicationId, userId));
            // This single save writes the quant changes, any new quant, the move's new state and
            // the move line together.
            await db.SaveChangesAsync();
        }
    }
}
