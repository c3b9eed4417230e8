/*
 * Wraps IStockPickingService with a narrower set of picking-order operations. These are creating a
 * picking, or a transfer, which is the same save with the voucher type forced to "transfer";
 * fetching the newest picking for an origin; looking one up; changing its state; and exporting it
 * as a CSV delivery note. Every call passes the application id through, so lookups stay inside
 * that application. The class holds no state besides the injected service.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.SWarehouse.Business.Models.PickingOrder;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business.Models
{
    /// <summary>
    /// The id, name and state of a saved picking, as handed back by the two create methods.
    /// </summary>
    public class CreateStockResponseModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public StockStateEnum State { get; set; }
    }
}

namespace GALREVAN.SWarehouse.Business.Models.PickingOrder
{
    /// <summary>
    /// Adds nothing to StockPickingRequestModel, so a value of it can be passed straight to
    /// IStockPickingService.SaveAsync.
    /// </summary>
    public class StockPickingModel : StockPickingRequestModel { }
}

namespace GALREVAN.SWarehouse.Business.Stock.PickingOrder
{
    public interface IPickingOrderService
    {
        Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid userId);
        Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid userId);
        Task<StockPickingViewModel> GetLastPickingOrder(Guid applicationId, string origin);
        Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id);
        Task<StockPickingViewModel> ConfirmPicking(Guid applicationId, Guid id, StockStateEnum state, Guid userId);
        Task<byte[]> ExportFileGoodDelivery(Guid applicationId, Guid id);
    }

    public class PickingOrderService : IPickingOrderService
    {
        private readonly IStockPickingService _stockPickingService;

        public PickingOrderService(IStockPickingService stockPickingService)
        {
            _stockPickingService = stockPickingService;
        }

        public async Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid userId)
        {
            var picking = await _stockPickingService.SaveAsync(applicationId, model, userId);
            return new CreateStockResponseModel { Id = picking.Id, Name = picking.Name, State = picking.State };
        }

        public Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid userId)
        {
            // Overwrites the caller's model in place before saving, so any voucher type sent in is
            // discarded and the same object shows "transfer" afterwards.
            model.VoucherType = "transfer";
            return CreatePickingOrder(applicationId, model, userId);
        }

        public async Task<StockPickingViewModel> GetLastPickingOrder(Guid applicationId, string origin)
        {
            // GetFilterAsync sorts by newest CreatedDate first, so the one-item page holds the
            // latest picking for the origin. A null or empty origin skips that filter and yields
            // the latest picking of any origin. No match yields null.
            var page = await _stockPickingService.GetFilterAsync(applicationId, new StockPickingQueryModel { Origin = origin, PageSize = 1 }, null);
            return page.Content.FirstOrDefault();
        }

        public Task<StockPickingViewModel> FindAsync(Guid applicationId, Guid id) => _stockPickingService.FindAsync(applicationId, id);

        /// <summary>
        /// Passes false for isCreateStockQuantInDestLocation and forwards whatever state is given.
        /// An id outside the application gives null.
        /// </summary>
        public async Task<StockPickingViewModel> ConfirmPicking(Guid applicationId, Guid id, StockStateEnum state, Guid userId) =>
            (await _stockPickingService.UpdateState(applicationId, new[] { id }, state, false, userId)).FirstOrDefault();

        // The good delivery note as CSV: the picking's name, origin and date, then a line per move.
        public async Task<byte[]> ExportFileGoodDelivery(Guid applicationId, Guid id)
        {
            // FindAsync returns null for an unknown id or one of another application, and that
            // null becomes an ArgumentException here.
            var picking = await _stockPickingService.FindAsync(applicationId, id) ?? throw new ArgumentException("StockPickingNotFound");
            var csv = new StringBuilder();
            // A picking not yet done has no DateDone, so its creation date is printed instead, as
            // year-month-day with dashes.
            csv.AppendLine(string.Join(",", picking.Name, picking.Origin, (picking.DateDone ?? picking.CreatedDate).ToString("yyyy-MM-dd")));
            foreach (var move in picking.Moves)
                csv.AppendLine(string.Join(",", move.ObjectId, move.Quantity, move.LocationId, move.LocationDestId));
            // GetBytes writes no byte order mark, so the file starts directly with the picking's
            // name.
            return Encoding.UTF8.GetBytes(csv.ToString());
        }
    }
}
