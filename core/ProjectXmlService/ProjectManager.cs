using MovieMaker.Models.Model.ProjectManagementModel;
using System.IO;
using System.Xml.Serialization;

namespace MovieMaker.ProjectXmlService
{
    /// <summary>Holds the project that the program opened.</summary>
    public class ProjectManager : IProjectManager
    {
        public ProjectModel CurrentProject { get; private set; }

        /// <summary>Opens a project file: the project model as XML.</summary>
        public void Open(string projectFile)
        {
            using (var stream = File.OpenRead(projectFile))
            {
                CurrentProject = (ProjectModel)new XmlSerializer(typeof(ProjectModel)).Deserialize(stream);
            }
        }
    }
}
