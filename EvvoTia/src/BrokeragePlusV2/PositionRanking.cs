namespace EvvoTia.BrokeragePlusV2 {
	/// <summary>
	/// Whether a position's strategy is ranked by the sessions list.
	/// </summary>
	public static class PositionRanking
	{
		/// <summary>
		/// True when there is no strategy name or the arm is not live; for a
		/// live arm, only when the arm is the sessions list itself.
		/// </summary>
		public static bool SessionsListRanks(string strategyName, bool armIsLive,
			bool armIsTheSessions)
		{
			// Without a strategy name, or on an arm that is not live, the sessions list always
			// ranks.
			return string.IsNullOrEmpty(strategyName) || !armIsLive || armIsTheSessions;
		}
	}
}
