namespace CyleNia.ServerConnection
{
    /// <summary>
    /// The password kind of the config server's connection settings. The parts name it only in a
    /// using alias (010 Robot.CleanupAndMenus.cs), so it holds no members.
    /// </summary>
    public static class ConfigSrvPassword
    {
    }
}
