/*
 * EF Core context that exposes one set per entity and wires the picking-to-moves and
 * inventory-to-lines relationships.
 */
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SWarehouse.Entities
{
    public class StockDbContext : DbContext
    {
        public StockDbContext(DbContextOptions<StockDbContext> options) : base(options) { }

        public DbSet<StockPicking> StockPickings { get; set; }
        public DbSet<StockMove> StockMoves { get; set; }
        public DbSet<StockMoveLine> StockMoveLines { get; set; }
        public DbSet<StockQuant> StockQuants { get; set; }
        public DbSet<StockInventory> StockInventories { get; set; }
        public DbSet<StockInventoryLine> StockInventoryLines { get; set; }
        public DbSet<ProductPackaging> ProductPackagings { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // PickingId is nullable, which would make the relationship optional and non-cascading
            // by default. The explicit Cascade deletes a picking's moves along with it.
            modelBuilder.Entity<StockPicking>().HasMany(x => x.Moves).WithOne().HasForeignKey(x => x.PickingId).OnDelete(DeleteBehavior.Cascade);
            // InventoryId is a non-nullable Guid, so the relationship is required and EF Core's
            // convention cascades deletes to the lines.
            modelBuilder.Entity<StockInventory>().HasMany(x => x.Cart).WithOne().HasForeignKey(x => x.InventoryId);
        }
    }
}
