/*
 * Lists weather definitions and finds one by WeatherType, returning the first match or null.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weather Info", menuName = "Wizordum/Weather Info", order = 1)]
public class WeatherInfo : ScriptableObject
{
    [System.Serializable]
    public class WeatherDefine
    {
        public WeatherType type;
        [SerializeField] string displayName;
        public string DisplayName { 
            get { 
                // An empty or missing displayName falls back to the enum name, so every define has
                // a label.
                if (!string.IsNullOrEmpty(displayName)) 
                    return displayName; 
                else return type.ToString();  
            } 
        }
    }

    public WeatherDefine[] defines;

    public WeatherDefine GetWeather(WeatherType type) {
        foreach(var def in defines) {
            if (def.type == type)
                return def;
        }
        return null;
    }
}
