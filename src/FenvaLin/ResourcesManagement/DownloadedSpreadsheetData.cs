/*
 * Keeps downloaded spreadsheet rows as object lists in a process-wide static dictionary keyed by
 * name, which the first save or load creates. Only callers set SpreadsheetsLoaded, and ClearData
 * empties the entries but leaves that flag unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    public static class DownloadedSpreadsheetData
    {
        public static bool SpreadsheetsLoaded
        {
            get { return spreadsheetsLoaded; }
            set { spreadsheetsLoaded = value; }
        }

        private static bool spreadsheetsLoaded = false;
        private static Dictionary<string, object> spreadsheets = null;

        public static void SaveSpreadsheet(string name, List<object> entries)
        {
            if (spreadsheets == null)
            {
                spreadsheets = new Dictionary<string, object>();
            }
            // A repeated name logs a warning first and then replaces the earlier list.
            if (spreadsheets.ContainsKey(name))
            {
                Debug.LogWarning("[DownloadedSpreadsheetData] [SaveSpreadsheet] Overriding spreadsheet: " + name);
            }
            // The list is stored by reference, so later changes the caller makes to it show up in
            // loaded results.
            spreadsheets[name] = entries;
        }

        public static List<object> LoadSpreadsheet(string name)
        {
            if (spreadsheets == null)
            {
                spreadsheets = new Dictionary<string, object>();
            }
            if (spreadsheets.ContainsKey(name))
            {
                // Returns null for a name that was never saved or has already been removed.
                return spreadsheets[name] as List<object>;
            }
            return null;
        }

        public static void RemoveSpreadsheet(string name)
        {
            if (spreadsheets != null && spreadsheets.ContainsKey(name))
            {
                spreadsheets.Remove(name);
            }
        }

        public static void ClearData()
        {
            if (spreadsheets != null)
            {
                spreadsheets.Clear();
            }
        }
    }
}
