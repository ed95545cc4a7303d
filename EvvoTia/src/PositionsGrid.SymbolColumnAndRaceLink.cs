namespace EvvoTia
{
    public sealed partial class PositionsGrid
    {
        /// <summary>
        /// The row data key that holds a position's symbol.
        /// </summary>
        private const string _positionSymbolColumn = "Symbol";

        /// <summary>
        /// Set when the grid is cleaned up, so a race cloud link still loading for it stops.
        /// </summary>
        private volatile bool _raceCloudLinkLoadAborted;

        public bool RaceCloudLinkLoadAborted => _raceCloudLinkLoadAborted;
    }
}
