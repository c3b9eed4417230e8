// Stand-in for the maker's framework GALREVAN.Framework.Logging, which can't be had: nothing is called on it.
namespace GALREVAN.Framework.Logging
{
    public interface ILoggingService { }

    public class LoggingService : ILoggingService { }
}
