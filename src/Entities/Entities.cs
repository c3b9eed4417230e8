/*
 * Persistence model for the warehouse. Every entity inherits id, application and audit fields from
 * BaseEntity. Pickings group moves, moves shift a quantity of an object between locations, quants
 * hold the quantity per object and location, and inventories hold counted lines.
 */
using System;
using System.Collections.Generic;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Entities.Enums
{
    /// <summary>
    /// Unless configured otherwise, stored by its numeric value (Draft 0, CONFIRMED 1, Done 2), so
    /// reordering the members changes the meaning of saved rows.
    /// </summary>
    public enum StockStateEnum { Draft, CONFIRMED, Done }
}

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// ApplicationId scopes rows to one application, and DoneMove filters quants by it.
    /// </summary>
    public abstract class BaseEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class StockPicking : BaseEntity
    {
        public string Name { get; set; }
        public string Origin { get; set; }
        public string VoucherType { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
        public StockStateEnum State { get; set; }
        public bool IsLocked { get; set; }
        public DateTime? DateDone { get; set; }
        /// <summary>
        /// Initialised empty so new pickings can add moves without a null check. Each move links
        /// back through StockMove.PickingId.
        /// </summary>
        public List<StockMove> Moves { get; set; } = new();
    }

    public class StockMove : BaseEntity
    {
        public Guid? PickingId { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Both locations are nullable. DoneMove leaves the quant on a null side untouched and
        /// creates no destination quant when LocationDestId is null.
        /// </summary>
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
        public StockStateEnum State { get; set; }
    }

    public class StockMoveLine : BaseEntity
    {
        public Guid MoveId { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? LocationDestId { get; set; }
        public DateTime Date { get; set; }
    }

    public class StockQuant : BaseEntity
    {
        public string ObjectId { get; set; }
        /// <summary>
        /// Unlike on moves, a quant's location is a non-nullable Guid, so every quant has one.
        /// </summary>
        public Guid LocationId { get; set; }
        public decimal Quantity { get; set; }
    }

    public class StockInventory : BaseEntity
    {
        public string Name { get; set; }
        public Guid LocationId { get; set; }
        public StockStateEnum State { get; set; }
        public List<StockInventoryLine> Cart { get; set; } = new();
    }

    public class StockInventoryLine : BaseEntity
    {
        public Guid InventoryId { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
    }

    public class ProductPackaging : BaseEntity
    {
        public string Name { get; set; }
        public string ObjectId { get; set; }
        public decimal Quantity { get; set; }
        public string Barcode { get; set; }
    }
}
