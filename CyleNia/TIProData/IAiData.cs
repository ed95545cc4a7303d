using System;
using System.Collections.Generic;
using CyleNia.TIProGUI.AI;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The AI feed of one segment (AiDataManager.GetAiData): its segment list, its strategies and,
    /// while subscribed, the CSV updates of the strategies' trades. The events come on the
    /// connection's thread.
    /// </summary>
    public interface IAiData
    {
        /// <summary>
        /// The segments the server runs (RequestSegments); as with the strategies, the answer goes
        /// to the listeners that have had none since they began to listen.
        /// </summary>
        event Action<List<AiSegment>> AiSegmentsReceived;

        /// <summary>
        /// The strategy list of a segment as the server's XML (sender, xml, segment, window id);
        /// AiUtils.GetStrategiesFromResponse reads it. The answer to RequestStrategies goes to the
        /// listeners that have had none since they began to listen.
        /// </summary>
        event Action<IAiData, string, string, string> AiStrategiesReceived;

        /// <summary>
        /// Trade records as CSV with a header row (sender, csv, epoch, segment, window id). A
        /// higher epoch means the server started its strategies again.
        /// </summary>
        event Action<IAiData, string, int, string, string> AiUpdateReceived;

        /// <summary>
        /// The server asks the windows to load everything again.
        /// </summary>
        event Action AiRefreshReceived;

        /// <summary>
        /// An update closed trades, so the historical trades have changed too.
        /// </summary>
        event Action AiUpdateIfHistoric;

        /// <summary>
        /// Asks for the segment list.
        /// </summary>
        void RequestSegments();

        /// <summary>
        /// Asks for the strategies of the segment.
        /// </summary>
        void RequestStrategies(string segmentCode);

        /// <summary>
        /// Starts the updates of the segment's trades; does nothing while they run.
        /// </summary>
        void SubscribeToUpdates(string segmentCode);

        /// <summary>
        /// Lets the updates end: they stop once no window listens to AiUpdateReceived.
        /// </summary>
        void UnsubscribeToUpdates();
    }
}
