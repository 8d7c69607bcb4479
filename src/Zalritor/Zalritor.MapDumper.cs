/*
 * Exports the active scene as a flat JSON list of objects and resolves the path ids it writes back
 * to transforms. DumpToJson walks chosen roots depth-first through Walk, and AppendNode writes one
 * entry per transform with its id, parent id, transform values and bounds; nesting is carried only
 * by the parent field. GetId builds ids from Segment, and FindById parses them back with
 * SplitSegment, ResolveRoot and ResolveChild against the active scene, so an id can resolve to
 * another object, or none, after names or sibling order change. Emit then stores the finished
 * text.
 */
using System; using System.Globalization; using System.IO; using System.Text; using UnityEngine; using UnityEngine.SceneManagement;

namespace Zalritor {
    /// <summary>
    /// Dumps the active scene's object hierarchy to JSON.
    /// Read-only Transform/Renderer/Collider queries.
    /// The JSON is written to a file in persistentDataPath; if the write
    /// throws, it is chunked into the log instead.
    /// </summary>
    public static class MapDumper {
        /// <summary>
        /// Gives up to three decimals with trailing zeros dropped and a dot separator in every
        /// locale: 1.23456 gives "1.235", 2.0 gives "2".
        /// </summary>
        private static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
        private static string Vec3(Vector3 v) { return "[" + F(v.x) + "," + F(v.y) + "," + F(v.z) + "]"; }
        private static string EscapeJson(string s) {
            if (s == null) return "";
            var sb = new StringBuilder(s.Length + 8);
            foreach (char c in s) {
                if (c == '"') sb.Append("\\\"");
                else if (c == '\\') sb.Append("\\\\");
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else if (c == '\t') sb.Append("\\t");
                else if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }
        // Root objects are counted among the scene's root GameObjects,
        // other objects among their parent's children.
        private static int SiblingsWithSameName(Transform t) {
            Transform p = t.parent; int n = 0;
            if (p == null) {
                var sc = t.gameObject.scene;
                foreach (GameObject r in sc.GetRootGameObjects()) { if (r.name == t.name) n++; }
            } else {
                for (int i = 0; i < p.childCount; i++) { if (p.GetChild(i).name == t.name) n++; }
            }
            return n;
        }
        private static string Segment(Transform t) {
            // The appended index is the position among all siblings, not among same-named ones:
            // children A, B, A give "A[0]", "B", "A[2]".
            if (SiblingsWithSameName(t) > 1) return t.name + "[" + t.GetSiblingIndex() + "]";
            return t.name;
        }
        /// <summary>Path-addressable id: 'Root/Parent/Child', indices appended only on name collision.</summary>
        public static string GetId(Transform t) {
            var sb = new StringBuilder(Segment(t));
            // Each ancestor's segment is inserted at the front, so the id reads from the root
            // down; every segment recounts its siblings, so the cost grows with depth times
            // sibling count.
            Transform p = t.parent; while (p != null) { sb.Insert(0, Segment(p) + "/"); p = p.parent; }
            return sb.ToString();
        }

        /// <summary>Inverse of GetId.</summary>
        public static Transform FindById(string id) {
            // Returns null for an empty id, or as soon as any segment finds no match.
            if (string.IsNullOrEmpty(id)) return null;
            string[] segs = id.Split('/');
            Transform cur = ResolveRoot(segs[0]);
            for (int i = 1; i < segs.Length && cur != null; i++) cur = ResolveChild(cur, segs[i]);
            return cur;
        }

        private static Transform ResolveRoot(string seg) {
            string name; int idx; SplitSegment(seg, out name, out idx);
            GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++) {
                // Roots match by name and, when an index is given, by their sibling index among
                // the scene roots, which is the value Segment wrote for them.
                if (roots[i].name == name && (idx < 0 || roots[i].transform.GetSiblingIndex() == idx)) return roots[i].transform;
            }
            return null;
        }

        private static Transform ResolveChild(Transform parent, string seg) {
            string name; int idx; SplitSegment(seg, out name, out idx);
            for (int i = 0; i < parent.childCount; i++) {
                Transform c = parent.GetChild(i);
                // Without an index the first child with the name is returned, which is the only
                // one whenever GetId wrote no index.
                if (c.name == name && (idx < 0 || c.GetSiblingIndex() == idx)) return c;
            }
            return null;
        }

        private static void SplitSegment(string seg, out string name, out int index) {
            index = -1;
            int br = seg.LastIndexOf('[');
            int v;
            // Only a trailing bracketed integer counts as an index: "Gate[3]" splits into Gate and
            // 3, while "Gate" or "Gate[x]" keep the whole text as the name with index -1.
            if (br >= 0 && seg.EndsWith("]") && int.TryParse(seg.Substring(br + 1, seg.Length - br - 2), out v)) { index = v; name = seg.Substring(0, br); }
            else name = seg;
        }

        private static bool SubtreeBounds(Transform t, out Bounds b) {
            // With no renderer anywhere in the subtree, this returns false and b is zero-size at
            // the object's position. Inactive renderers are left out, as they report empty bounds at
            // the world origin.
            b = new Bounds(t.position, Vector3.zero);
            Renderer[] rs = t.GetComponentsInChildren<Renderer>(false);
            bool any = false;
            // The first renderer seeds the bounds, so the object's own position is not
            // encapsulated unless a renderer covers it.
            for (int i = 0; i < rs.Length; i++) { if (!any) { b = rs[i].bounds; any = true; } else b.Encapsulate(rs[i].bounds); }
            return any;
        }

        private static string BoundsJson(Bounds b) { return "{\"center\":" + Vec3(b.center) + ",\"size\":" + Vec3(b.size) + "}"; }

        /// <summary>
        /// Walk the active scene and emit a JSON hierarchy. rootFilter narrows
        /// to roots whose name contains the filter; maxDepth caps recursion;
        /// skipClones omits (Clone) subtrees.
        /// </summary>
        public static void DumpToJson(string rootFilter, int maxDepth, bool skipClones) {
            Scene scene = SceneManager.GetActiveScene();
            var json = new StringBuilder(1 << 16);
            json.Append("{\"scene\":\"").Append(EscapeJson(scene.name)).Append("\",");
            json.Append("\"objects\":[");
            // A one-element array lets every recursive Walk call share the flag that keeps a comma
            // out before the first object.
            bool[] first = new bool[] { true };
            foreach (GameObject root in scene.GetRootGameObjects()) {
                Transform t = root.transform;
                // A null filter keeps every root; otherwise the match is a case-insensitive
                // substring.
                if (rootFilter != null && t.name.IndexOf(rootFilter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                Walk(t, 0, maxDepth, skipClones, json, first);
            }
            json.Append("]}");
            Emit(json.ToString(), scene.name);
        }

        private static void Walk(Transform t, int depth, int maxDepth, bool skipClones, StringBuilder json, bool[] first) {
            // The check applies at every depth, and a skipped node's descendants are never
            // visited.
            if (skipClones && t.name.IndexOf("(Clone)", StringComparison.Ordinal) >= 0) return;
            AppendNode(t, depth, json, first);
            // Roots have depth 0, so maxDepth 0 writes only roots; nodes at maxDepth are written
            // but their children are not.
            if (depth >= maxDepth) return;
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), depth + 1, maxDepth, skipClones, json, first);
        }

        private static void AppendNode(Transform t, int depth, StringBuilder json, bool[] first) {
            if (!first[0]) json.Append(",");
            first[0] = false;
            // GetComponent reads only this object's own components; renderers on descendants show
            // up only in subtreeBounds.
            Renderer r = t.GetComponent<Renderer>();
            Collider c = t.GetComponent<Collider>();
            json.Append("{");
            json.Append("\"id\":\"").Append(EscapeJson(GetId(t))).Append("\",");
            json.Append("\"name\":\"").Append(EscapeJson(t.name)).Append("\",");
            // Roots get an empty parent string.
            json.Append("\"parent\":\"").Append(t.parent != null ? EscapeJson(GetId(t.parent)) : "").Append("\",");
            json.Append("\"depth\":").Append(depth).Append(",");
            json.Append("\"childCount\":").Append(t.childCount).Append(",");
            json.Append("\"worldPos\":").Append(Vec3(t.position)).Append(",");
            json.Append("\"localPos\":").Append(Vec3(t.localPosition)).Append(",");
            json.Append("\"localRot\":").Append(Vec3(t.localEulerAngles)).Append(",");
            json.Append("\"localScale\":").Append(Vec3(t.localScale)).Append(",");
            json.Append("\"hasRenderer\":").Append(r != null ? "true" : "false").Append(",");
            json.Append("\"hasCollider\":").Append(c != null ? "true" : "false");
            // Bounds prefer the renderer over the collider; both are world-space boxes, and
            // boundsSource records which one was used.
            if (r != null) { json.Append(",\"bounds\":").Append(BoundsJson(r.bounds)); json.Append(",\"boundsSource\":\"renderer\""); }
            else if (c != null) { json.Append(",\"bounds\":").Append(BoundsJson(c.bounds)); json.Append(",\"boundsSource\":\"collider\""); }
            // This covers the active renderers of the node and its descendants.
            Bounds sb; if (SubtreeBounds(t, out sb)) json.Append(",\"subtreeBounds\":").Append(BoundsJson(sb));
            json.Append("}");
        }

        private static void Emit(string json, string sceneName) {
            // Spaces and slashes become underscores so the scene name fits into a single file
            // name.
            string safe = sceneName.Replace(" ", "_").Replace("/", "_");
            string path = Application.persistentDataPath + "/mapdump_" + safe + ".json";
            bool wrote = false;
            try { File.WriteAllText(path, json); wrote = true; }
            catch (Exception e) {
                Logger.Log("MapDumper: file write failed (" + e.GetType().Name + "), falling back to chunked log.");
            }
            if (wrote) Logger.Log("MapDumper: wrote " + json.Length + " bytes to " + path);
            else {
                const int CHUNK = 2000;
                // Ceiling division: 4500 characters give (4500 + 1999) / 2000 = 3 chunks of 2000,
                // 2000 and 500.
                int totalChunks = (json.Length + CHUNK - 1) / CHUNK;
                Logger.Log("MAPDUMP_BEGIN scene=" + sceneName + " chunks=" + totalChunks + " bytes=" + json.Length);
                for (int i = 0; i < totalChunks; i++) {
                    int start = i * CHUNK;
                    int len = Math.Min(CHUNK, json.Length - start);
                    // Chunk numbers start at 0, so the last of 3 is tagged [2/3]; joining the
                    // chunk bodies in order restores the JSON.
                    Logger.Log("MAPDUMP[" + i + "/" + totalChunks + "]" + json.Substring(start, len));
                }
                Logger.Log("MAPDUMP_END");
            }
        }
    }
}
