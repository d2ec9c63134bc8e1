/*
 * Holds the achievement definitions as a ScriptableObject asset. It offers lookups by id or by
 * index, and a ClearAll that overwrites every entry's texts, statistic type and id.
 */
using UnityEngine;

namespace ZENVOTRO
{
	[System.Serializable]
	public class AchievementInfo
	{
		public string name;
		public string description;
		public string GOGDescription;
		public Sprite icon;
		public string id;

		public bool hiddenAchievement;
		public bool wip;

		public StatisticType statisticType = StatisticType.none;
		public int statisticGoal = 1;
	}

	[CreateAssetMenu(fileName = "[NEW]Achievements Bank", menuName = "Wizordum/AchievementsBank", order = 2)]
	public class AchievementsBank : ScriptableObject
	{
		public AchievementInfo[] achievements;
		public Sprite defaultAchievementIcon;

		public AchievementInfo GetAchievement(string id)
		{
			// Linear search that returns the first entry whose id matches. A missing icon is
			// filled with the default on the stored entry itself.
			foreach(AchievementInfo info in achievements)
			{
				if (id == info.id) {
					if (info.icon == null) {
						info.icon = defaultAchievementIcon;
					}
					return info;
				}
			}

			return null;
		}

		public AchievementInfo GetAchievement(int index)
		{
			if (index < 0 || index >= achievements.Length) {
				return null;
			}

			return achievements[index];
		}

		public void ClearAll()
		{
			foreach (AchievementInfo info in achievements) {
				info.name = "Secret";
				info.description = "Top secret achievement!";
				info.GOGDescription = "";
				info.statisticType = StatisticType.none;
                // Once the ids are cleared, lookups by the old ids return null.
                info.id = "";
            }
		}
	}
}
