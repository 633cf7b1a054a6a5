using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace MyClasses
{
    /// <summary>
    /// Texts from Resources/Localization.json; a missing key reads as itself.
    /// </summary>
    public static class MyLocalizationManager
    {
        private static Dictionary<string, string> table;

        public static string LoadKey(string key)
        {
            if (table == null)
            {
                table = JsonSerializer.Deserialize<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization").bytes);
            }
            return table.TryGetValue(key, out string text) ? text : key;
        }

        /// <summary>
        /// The credits format, with {0} to {3} for the publisher, developer, team and QA titles.
        /// </summary>
        public static string GetCredits()
        {
            return LoadKey("_CREDITS");
        }
    }
}
