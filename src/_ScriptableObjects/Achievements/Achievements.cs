/*
 * Unlocks achievements from the bank and keeps statistic-driven ones in step with the profile and
 * GameService. Every unlock passes through Unlock, which raises the profile value to the goal,
 * saves it and reports non-wip achievements to the platform. OnStatChanged checks a statistic
 * against every achievement that tracks it. Temporary changes are only queued and are checked when
 * CommitChanges runs after ProfileManager.ApplyTemporaryStats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZENVOTRO
{
	public static class Achievements
	{
		public const int maxAchievements = 64;

		// statistics raised temporarily (during a level), evaluated by CommitChanges
		private static readonly HashSet<StatisticType> pendingStats = new HashSet<StatisticType>();

		private static AchievementsBank Bank
		{
			// Prefers the game's own bank and falls back to the one from GameService.
			get { return Game.AchievementsBank != null ? Game.AchievementsBank : GameService.GetAchievementsBank(); }
		}

		/// <summary>
		/// Unlike AchieveSafe, this ignores the game type and logs a warning for an unknown id.
		/// </summary>
		public static void Achieve(string id)
		{
			AchievementInfo info = Bank != null ? Bank.GetAchievement(id) : null;
			if (info == null)
			{
				Debug.LogWarning("[ACHIEVEMENTS] Unknown achievement: " + id);
				return;
			}
			Unlock(info);
		}

		// No achievements from custom or editor levels; empty and unknown ids are ignored.
		public static void AchieveSafe(string id)
		{
			if (string.IsNullOrEmpty(id) || LiveData.CurrentGameType == GameType.customLevel || LiveData.CurrentGameType == GameType.editorLevel)
				return;

			AchievementInfo info = Bank != null ? Bank.GetAchievement(id) : null;
			if (info != null)
				Unlock(info);
		}

		private static void Unlock(AchievementInfo info)
		{
			AchievementsProfile profile = ProfileManager.Achievements;
			// Returns at once for an achievement already unlocked, so repeated calls neither save
			// nor report again.
			if (profile.IsAchieved(info.id))
				return;

			// Max keeps a stored value above the goal. With goal 10 and a stored 12, 12 stays.
			profile.SetValue(info, Mathf.Max(info.statisticGoal, profile.GetValue(info.id)));
			ProfileManager.SaveProgress();
			Debug.Log("[ACHIEVEMENTS] Unlocked: " + info.id);

			// work-in-progress achievements are not on the platform yet
			if (!info.wip)
				GameService.TriggerAchievement(info.id);
		}

		// Restores the session statistics from the profile and sends the platform what was unlocked while it was away.
		public static void CheckAchievementsOnGameStart()
		{
			if (Bank == null)
				return;

			AchievementsProfile profile = ProfileManager.Achievements;
			foreach (AchievementInfo info in Bank.achievements)
			{
				if (info.statisticType != StatisticType.none)
				{
					// Copies each tracked value from the achievements profile into the session
					// statistics.
					ProfileManager.Stats.SetValue(info.statisticType, (uint)profile.GetValue(info.id), true);
					// Catches achievements whose stored value reached the goal without an unlock
					// being recorded.
					if (!profile.IsAchieved(info.id) && profile.GetValue(info.id) >= info.statisticGoal)
						Unlock(info);
				}
				// Every unlocked achievement is sent again on each start, including ones the
				// platform already has.
				if (profile.IsAchieved(info.id) && !info.wip)
					GameService.TriggerAchievement(info.id);
			}
			GameService.StoreStats();
		}

		public static void OnStatChanged(StatisticType type, int value, bool temporary = false)
		{
			if (temporary)
			{
				// Only the type is queued, and the HashSet keeps one entry per type. CommitChanges
				// reads the value later from ProfileManager.Stats.
				pendingStats.Add(type);
				return;
			}

			GameService.SetStat(type.ToString(), value);
			if (Bank == null)
				return;

			AchievementsProfile profile = ProfileManager.Achievements;
			foreach (AchievementInfo info in Bank.achievements)
			{
				if (info.statisticType != type || profile.IsAchieved(info.id))
					continue;

				// Progress only grows. With goal 50 and a stored 20, a value of 10 leaves 20 and a
				// value of 30 stores 30. Such progress is not saved here; the save comes from
				// Unlock or CommitChanges.
				if (value >= info.statisticGoal)
					Unlock(info);
				else if (value > profile.GetValue(info.id))
					profile.SetValue(info, value);
			}
		}

		public static void CommitStat(StatisticType type)
		{
			GameService.SetStat(type.ToString(), (int)ProfileManager.Stats.GetValue(type));
			GameService.StoreStats();
			ProfileManager.SaveProgress();
		}

		// Adds the temporary statistics to the profile ones, unlocks what they reached and stores everything.
		public static void CommitChanges()
		{
			// This must run before the loop so the values read there include the temporary
			// statistics.
			ProfileManager.ApplyTemporaryStats();
			foreach (StatisticType type in pendingStats)
				OnStatChanged(type, (int)ProfileManager.Stats.GetValue(type));
			pendingStats.Clear();

			GameService.StoreStats();
			ProfileManager.SaveProgress();
		}
	}
}
