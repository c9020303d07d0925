namespace Playful.SuperLucky.Gameplay.Trinkets
{
	/// <summary>
	/// This enum refers to "segments" required to earn Persephone's Ring.
	/// </summary>
	public enum CollectionStatusType
	{
		LevelCompletion,
		HiddenClover,
		AllLettersClover,
		CoinCountClover,
		LuckyLetterL,
		LuckyLetterU,
		LuckyLetterC,
		LuckyLetterK,
		LuckyLetterY,
		/// <summary>
		/// All follows the segments, so its integer value, 9, equals the number of segments listed before it.
		/// </summary>
		All,
		Coins,
		HighScores,
		LevelsBeat
	}
}
