namespace CyleNia.TIProData
{
    /// <summary>
    /// An image asked of an ImageCacheManager has arrived; asking again now gives it.
    /// </summary>
    public delegate void CachedImageAvailableHandler();
}
