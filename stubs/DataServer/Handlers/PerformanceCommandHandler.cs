namespace DataServer
{
    /// <summary>
    /// "performance_command": the Robot's performance window, answered as PerformanceHandler
    /// describes.
    /// </summary>
    public class PerformanceCommandHandler : PerformanceHandler
    {
        public PerformanceCommandHandler(ServerData data)
            : base("performance_command", data)
        {
        }
    }
}
