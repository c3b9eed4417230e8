namespace GALREVAN.SWarehouse.Business.Stock.StockOnHand
{
    // Its controller has no action yet, so the service has no member.
    public interface IStockOnHandService { }

    public class StockOnHandService : IStockOnHandService { }
}
