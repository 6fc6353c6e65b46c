/*
 * Turns downloaded spreadsheet files into parsed JSON and stores them before base post-processing.
 * For each file handler, the bytes are decoded as UTF-16 text from fresh content, else from local
 * content, else an empty string is used. The parsed array goes to ReadSpreadsheet, which
 * subclasses can override.
 */
using System.Collections.Generic;
using System.Text;
using Belvinia;
using FenvaLin.ResourcesManagement.Handlers;
using FenvaLin.ResourcesManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaSheetDownloader : BelviniaFileDownloader
    {
        public BelviniaSheetDownloader() : base()
        {
        }

        protected override void PostDownloading()
        {
            foreach (FileHandlerWithLocalContent fh in this.fileHandlers)
            {
                string text = string.Empty;

                if (fh.HasContent)
                {
                    text = Encoding.Unicode.GetString(fh.Content);
                }
                else
                {
                    var localContent = fh.LocalContent;

                    if (localContent != null)
                    {
                        text = Encoding.Unicode.GetString(localContent);
                    }
                }

                // The cast yields null when the JSON root is not an array, and ReadSpreadsheet
                // then receives null.
                List<object> spreadsheet = JSONConverter.ToObject(text) as List<object>;

                ReadSpreadsheet(fh.label, spreadsheet);
            }

            // Set after every handler has been read and before base post-processing runs.
            DownloadedSpreadsheetData.SpreadsheetsLoaded = true;

            base.PostDownloading();
        }

        protected virtual void ReadSpreadsheet(string spreadsheetLabel, List<object> spreadsheet)
        {
            DownloadedSpreadsheetData.SaveSpreadsheet(spreadsheetLabel, spreadsheet);
        }
    }
}
