namespace ZENVOTRO
{
	public static class Achievements
	{
		public const int maxAchievements = 64;

		public static void Achieve(string id) { }
		public static void AchieveSafe(string id) { }
		public static void CheckAchievementsOnGameStart() { }
		public static void CommitChanges() { }
		public static void CommitStat(StatisticType type) { }
		public static void OnStatChanged(StatisticType type, int value, bool temporary = false) { }
	}
}
