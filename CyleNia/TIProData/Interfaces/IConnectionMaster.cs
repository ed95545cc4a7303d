namespace CyleNia.TIProData.Interfaces
{
    /// <summary>
    /// The connection to the data server and the managers that share it, handed to every part.
    /// </summary>
    public interface IConnectionMaster
    {
    }
}
