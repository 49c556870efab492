namespace SkillzSDK {

	// Server environment the SDK connects to
	public enum Environment {
		/// <summary>
		/// Sandbox and Production are separate server environments, so matches and players are not
		/// shared between them.
		/// </summary>
		Sandbox,
		Production
	}

	// Orientation the game is played in
	public enum Orientation {
		Landscape,
		Portrait
	}

	// Outcome of a turn based match
	public enum TurnBasedMatchOutcome {
		/// <summary>
		/// Outcome of the whole match, as opposed to TurnBasedRoundOutcome for a single round.
		/// </summary>
		Loss,
		Win,
		Draw,
		NoOutcome
	}

	// Outcome of a single round in a turn based match
	public enum TurnBasedRoundOutcome {
		Loss,
		Win,
		Draw,
		NoOutcome
	}
}
