using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.GAService
{
    /// <summary>
    /// Stand-in for the analytics (GA) service, which is not rebuilt here: it sends nothing and writes
    /// each recorded event to the log.
    /// </summary>
    public class GAServiceStub : IGAService
    {
        private readonly ILog _logger;

        public GAServiceStub(ILog logger)
        {
            _logger = logger;
        }

        public void RecordBehavior(BehaviorEvent behavior)
        {
            _logger.Log(LogType.INF, $"analytics event: {behavior.Category} {behavior.Action} {behavior.Label}");
        }
    }
}
