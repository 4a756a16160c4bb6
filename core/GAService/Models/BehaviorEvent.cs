namespace MovieMaker.GAService.Models
{
    /// <summary>An analytics event: what the user did (category and action) and its details (label).</summary>
    public abstract class BehaviorEvent
    {
        protected BehaviorEvent(string category, string action, string label = "")
        {
            Category = category;
            Action = action;
            Label = label;
        }

        public string Category { get; }

        public string Action { get; }

        public string Label { get; }
    }
}
