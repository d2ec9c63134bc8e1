// Stand-in for UnityEngine.InputSystem (Input System package): InputActionAsset and InputActionMap, loadable from JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    // JSON: { "maps": [ { "name": "Player", "actions": [ { "name": "Fire", "type": "Button", "handlers": ["OnFire"],
    //   "bindings": [ { "path": "<Mouse>/leftButton" }, { "name": "WASD", "path": "2DVector", "isComposite": true },
    //   { "name": "up", "path": "<Keyboard>/w", "isPartOfComposite": true }, ... ] } ] } ] }
    // Unity's own layout (bindings listed on the map, each naming its "action") is read too.
    [JsonObject(MemberSerialization.OptIn)]
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField, JsonProperty("maps")] List<InputActionMap> m_Maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps.AsReadOnly();
        public bool enabled => m_Maps.Any(m => m.enabled);

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        public void LoadFromJson(string json)
        {
            m_Maps.Clear();
            JsonConvert.PopulateObject(json, this);
            Link();
        }

        public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || m.id.ToString() == nameOrId);
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in '{name}'");
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0)
                action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else
                foreach (var map in m_Maps)
                    if ((action = map.FindAction(actionNameOrId)) != null) break;
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }

        public void Disable() { foreach (var m in m_Maps) m.Disable(); }

        internal InputActionAsset Copy()
        {
            var copy = FromJson(ToJson());
            copy.name = name;
            return copy;
        }

        void Link()
        {
            foreach (var m in m_Maps) m.m_Asset = this;
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context) => Link();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public sealed class InputActionMap
    {
        [SerializeField, JsonProperty("name")] string m_Name;
        [SerializeField, JsonProperty("id")] Guid m_Id;
        [SerializeField, JsonProperty("actions")] List<InputAction> m_Actions = new List<InputAction>();
        [SerializeField, JsonProperty("bindings")] List<InputBinding> m_UnityBindings;

        internal InputActionAsset m_Asset;

        public InputActionMap() { m_Id = Guid.NewGuid(); }

        public InputActionMap(string name) : this() { m_Name = name; }

        public string name => m_Name;
        public Guid id => m_Id;
        public InputActionAsset asset => m_Asset;
        public IReadOnlyList<InputAction> actions => m_Actions.AsReadOnly();
        public IReadOnlyList<InputBinding> bindings => m_Actions.SelectMany(a => a.m_Bindings).ToList().AsReadOnly();
        public bool enabled => m_Actions.Any(a => a.enabled);

        /// <summary>
        /// Nothing checks the name here, so a duplicate or empty name is added as it is. Unity's
        /// AddAction throws for either.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { m_Map = this };
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var action = m_Actions.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || a.id.ToString() == nameOrId);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{nameOrId}' in map '{m_Name}'");
            return action;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }

        public void Disable() { foreach (var a in m_Actions) a.Disable(); }

        public override string ToString() => m_Name;

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (m_Id == Guid.Empty) m_Id = Guid.NewGuid();
            foreach (var a in m_Actions) a.m_Map = this;
            if (m_UnityBindings == null) return;
            foreach (var b in m_UnityBindings)
            {
                var action = FindAction(b.action);
                if (action == null) continue;
                var copy = b;
                if (copy.id == Guid.Empty) copy.id = Guid.NewGuid();
                copy.action = action.name;
                action.m_Bindings.Add(copy);
            }
            m_UnityBindings = null;
        }
    }
}
