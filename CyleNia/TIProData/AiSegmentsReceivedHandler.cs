using System.Collections.Generic;
using CyleNia.TIProGUI.AI;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The AI segments (groups of strategies) the server offers, asked for with IAiData.RequestSegments.
    /// </summary>
    public delegate void AiSegmentsReceivedHandler(List<AiSegment> segments);
}
