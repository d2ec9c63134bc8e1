namespace Wulfordum
{
    // Wolfenstein 3D map codes (plane 0: walls and doors, plane 1: objects) and what they become in Wizordum.
    public static class WizordumUtilData {

        public const int FIRST_DOOR = 90; // plane 0 codes below this are walls, 90 - 101 doors, 106+ floor areas
        public const int PUSHWALL = 98; // plane 1

        // door_type of the importer: DoorType (src/GameSourceMiscEnums.cs)
        public static DoorType GetDoorType(int wallCode) {
            switch (wallCode) {
                case 90: case 91: return DoorType.Normal; // vertical, horizontal
                case 92: case 93: return DoorType.Gold;
                case 94: case 95: return DoorType.Silver;
                case 100: case 101: return DoorType.Elevator;
                default: return DoorType.None;
            }
        }

        // static objects, plane 1 codes 23 - 70
        static readonly WizordumEntity[] staticObjects = {
            WizordumEntity.WaterDrip, WizordumEntity.BarrelExplode, WizordumEntity.Table1, WizordumEntity.CandlePole1,           // 23 puddle, green barrel, table, floor lamp
            WizordumEntity.Chandelier, WizordumEntity.SkeletonHanging, WizordumEntity.PickupHealthShard, WizordumEntity.PillarTown, // 27 chandelier, hanged man, dog food, pillar
            WizordumEntity.FlowerPot1, WizordumEntity.BonesBig1, WizordumEntity.None, WizordumEntity.Pottery2,                 // 31 tree, skeleton, sink, potted plant
            WizordumEntity.Pottery2, WizordumEntity.Table4, WizordumEntity.CandlesGroup, WizordumEntity.ChainHanging,          // 35 urn, bare table, ceiling light, kitchen stuff
            WizordumEntity.StatueKnight, WizordumEntity.CageHanging, WizordumEntity.CageHanging, WizordumEntity.BonesBig2,      // 39 armor, cage, skeleton in cage, skeleton
            WizordumEntity.PickupKeyGold, WizordumEntity.PickupKeySilver, WizordumEntity.None, WizordumEntity.Pottery1,        // 43 gold key, silver key, bed, basket
            WizordumEntity.PickupMinorHealthPotion, WizordumEntity.PickupGreaterHealthPotion, WizordumEntity.PickupAmmo, WizordumEntity.PickupWeapon1, // 47 food, first aid, clip, machine gun
            WizordumEntity.PickupWeapon2, WizordumEntity.PickupGoldCoins, WizordumEntity.PickupGoldChalice, WizordumEntity.PickupTreasureBox, // 51 chain gun, cross, chalice, chest
            WizordumEntity.PickupTreasurePile, WizordumEntity.PickupBreastplateArmor, WizordumEntity.BonesBig4, WizordumEntity.Barrel, // 55 crown, extra life, gibs, barrel
            WizordumEntity.WaterBasin, WizordumEntity.WaterBasin, WizordumEntity.BloodPool, WizordumEntity.FlagBanner,         // 59 well, empty well, blood, flag
            WizordumEntity.Aardwolf, WizordumEntity.BonesSmall2, WizordumEntity.BonesSmall3, WizordumEntity.BonesSmall4,       // 63 sign, bones 1 - 3
            WizordumEntity.Table3, WizordumEntity.None, WizordumEntity.WeaponRack2, WizordumEntity.FoliageCeiling1             // 67 pots, stove, spears, vines
        };

        // enemies: first code of each block of 8 (4 standing, 4 patrolling, facing east, north, west, south)
        static readonly int[] enemyBlocks = { 108, 144, 180, 116, 152, 188, 126, 162, 198, 134, 170, 206, 216, 234, 252 };
        static readonly WizordumEntity[] enemyTypes = { WizordumEntity.EnemyGoblinBerserk, WizordumEntity.EnemyGoblinCaster, WizordumEntity.EnemyShieldOgre, WizordumEntity.EnemyRat, WizordumEntity.EnemyUndead };

        // rotation in degrees, counter-clockwise from east as in Wolfenstein 3D
        public static WizordumEntity GetEntity(int objectCode, out float rotation) {
            rotation = 0;
            if (objectCode >= 19 && objectCode <= 22) {
                rotation = new float[] { 90, 0, 270, 180 }[objectCode - 19]; // north, east, south, west
                return WizordumEntity.PlayerStart;
            }
            if (objectCode >= 23 && objectCode < 23 + staticObjects.Length) {
                return staticObjects[objectCode - 23];
            }
            for (int i = 0; i < enemyBlocks.Length; i++) {
                if (objectCode >= enemyBlocks[i] && objectCode < enemyBlocks[i] + 8) {
                    rotation = ((objectCode - enemyBlocks[i]) % 4) * 90;
                    return enemyTypes[i / 3];
                }
            }
            switch (objectCode) {
                case PUSHWALL: return WizordumEntity.PushWallSecret;
                case 124: return WizordumEntity.MageBody1; // dead guard
                case 160: case 178: case 179: case 196: case 197: case 214: case 215: return WizordumEntity.EnemyEliteOgre; // bosses
                case 224: case 225: case 226: case 227: return WizordumEntity.EnemyBonusPiglet; // ghosts
                default: return WizordumEntity.None;
            }
        }
    }
}
