/*
 * Exposes the project that is currently open.
 */
using MovieMaker.Models.Model.ProjectManagementModel;

namespace MovieMaker.ProjectXmlService
{
    public interface IProjectManager
    {
        ProjectModel CurrentProject { get; }
    }
}
