/*
 * Reads a start-files spreadsheet that lists resources by Type and FileName. It hands each group
 * of file names to the matching downloader set in the inspector: spreadsheets, Encog files or
 * asset bundles. It only assigns the lists and does not start those downloaders.
 */
using System.Collections.Generic;
using Belvinia;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaStartFilesSheetDownloader : BelviniaSheetDownloader
    {
        [Header("Start Files Setting")]
        [SerializeField] protected BelviniaFileDownloader StaticDataDownloader;
        [SerializeField] protected BelviniaFileDownloader EncogDataDownloader;
        [SerializeField] protected BelviniaFileDownloader AssetBundleDownloader;

        private enum FileType
        {
            Spreadsheet,
            Encog,
            AssetBundle
        }

        public BelviniaStartFilesSheetDownloader() : base()
        {
        }

        protected override void ReadSpreadsheet(string spreadsheetLabel, List<object> spreadsheet)
        {
            // A null spreadsheet, as when the JSON root was not an array, leaves all three
            // downloaders' file lists untouched.
            if (spreadsheet != null)
            {
                List<string> assetBundles = new List<string>();
                List<string> spreadsheets = new List<string>();
                List<string> encogs = new List<string>();
                foreach (object o in spreadsheet)
                {
                    // Each row must be a dictionary holding a string under both Type and FileName.
                    Dictionary<string, object> resourceInfo = o as Dictionary<string, object>;

                    string type = resourceInfo["Type"] as string;


                    // Type is matched case-sensitively against the enum member names, e.g.
                    // "Encog"; rows with any other Type are skipped.
                    if (type.Equals(FileType.Spreadsheet.ToString()))
                    {
                        spreadsheets.Add(resourceInfo["FileName"] as string);
                    }
                    else if (type.Equals(FileType.Encog.ToString()))
                    {
                        encogs.Add(resourceInfo["FileName"] as string);
                    }
                    else if (type.Equals(FileType.AssetBundle.ToString()))
                    {
                        assetBundles.Add(resourceInfo["FileName"] as string);
                    }

                }

                // Each downloader receives a list even when no rows matched it, in which case the
                // list is empty.
                StaticDataDownloader.SetFilesToDownload(spreadsheets);
                EncogDataDownloader.SetFilesToDownload(encogs);
                AssetBundleDownloader.SetFilesToDownload(assetBundles);
            }
        }
    }
}
