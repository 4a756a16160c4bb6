using System.Collections.Generic;

namespace MovieMaker.Models.Model.ProjectManagementModel
{
    public class ProjectModel
    {
        public List<OperationLog> _OperationLogs { get; set; } = new List<OperationLog>();
    }

    public class OperationLog
    {
        public List<ClipModel> _videos { get; set; } = new List<ClipModel>();
    }

    /// <summary>A clip on the timeline, and the material it plays.</summary>
    public class ClipModel
    {
        public MaterialModel RawModel { get; set; }
    }
}
