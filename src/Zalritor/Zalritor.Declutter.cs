/*
 * Hides scene clutter by deactivating every object in the active scene whose name starts with a
 * prefix from a list chosen by scene name and mode. GetPrefixes picks the list, Apply walks each
 * root's full hierarchy and tests names with MatchesAny, and the number hidden is logged.
 */
using System; using UnityEngine; using UnityEngine.SceneManagement;

namespace Zalritor {
    /// <summary>
    /// In-game declutter modes. 0 = stock, 1 = conservative (m1),
    /// 2 = aggressive (m1 + m2 extra prefixes).
    /// Matching objects are hidden (deactivated), not destroyed.
    /// </summary>
    public static class Declutter {
        private static readonly Vector3 EXILE = new Vector3(0f, -100000f, 0f);

        private static readonly string[] IslandM1 = { "Fence1A", "House", "Mast", "Rock", "Tower" };
        private static readonly string[] IslandM2Extra = { "Cliff" };
        private static readonly string[] MilitaryM1 = { "Big_building", "Block", "Building", "Chimney", "ConcreteShalter",
            "Gate", "LightTower", "Shelter_B", "SlindingGate", "Tower", "Wired", "WoodDeck", "WoodFence", "WoodOverpass" };
        private static readonly string[] MilitaryM2Extra = { "BenzinTank", "Bush_A", "Column", "ConcreteTube", "Container",
            "Cube", "OilTank", "Pilon", "StoneBag", "WoodCrate" };

        public static string[] GetPrefixes(string scene, int mode) {
            // A scene name containing "Island" is checked before "Military", so a name with both
            // gets the island lists; mode 2 gives 14 + 10 = 24 prefixes on a military scene and 5
            // + 1 = 6 on an island scene, and modes above 2 act as 2.
            if (mode <= 0 || scene == null) return new string[0];
            bool m2 = mode >= 2;
            if (scene.IndexOf("Island", StringComparison.OrdinalIgnoreCase) >= 0)
                return m2 ? Combine(IslandM1, IslandM2Extra) : IslandM1;
            if (scene.IndexOf("Military", StringComparison.OrdinalIgnoreCase) >= 0)
                return m2 ? Combine(MilitaryM1, MilitaryM2Extra) : MilitaryM1;
            return new string[0];
        }

        public static void Apply(int mode) {
            Scene s = SceneManager.GetActiveScene();
            string[] prefixes = GetPrefixes(s.name, mode);
            if (prefixes.Length == 0) { Logger.Log("Declutter: mode " + mode + " on '" + s.name + "' - nothing to do"); return; }
            int count = 0;
            foreach (GameObject rootGo in s.GetRootGameObjects()) {
                // Inactive objects are included, so objects already hidden, or under a hidden
                // parent, are matched and counted again; the array is taken before any
                // deactivation, so hiding a parent does not drop its children from this pass.
                Transform[] all = rootGo.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in all) {
                    if (t == null) continue;
                    if (MatchesAny(t.name, prefixes)) {
                        t.gameObject.SetActive(false);
                        count++;
                    }
                }
            }
            Logger.Log("Declutter: mode " + mode + " on '" + s.name + "' hid " + count + " objects across " + prefixes.Length + " prefixes");
        }

        private static bool MatchesAny(string name, string[] prefixes) {
            // Matching is ordinal, case-sensitive and only at the start: "Tower" matches
            // "Tower_02" but not "LightTower", which needs its own prefix.
            for (int i = 0; i < prefixes.Length; i++) if (name.StartsWith(prefixes[i], StringComparison.Ordinal)) return true;
            return false;
        }

        private static string[] Combine(string[] a, string[] b) {
            string[] r = new string[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
