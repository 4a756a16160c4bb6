/*
 * Takes one analytics event per call for recording.
 */
using MovieMaker.GAService.Models;

namespace MovieMaker.GAService.ITF
{
    public interface IGAService
    {
        void RecordBehavior(BehaviorEvent behavior);
    }
}
