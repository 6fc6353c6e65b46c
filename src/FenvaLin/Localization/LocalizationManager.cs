/*
 * Loads one language's column of a localization spreadsheet into a key-to-text dictionary and
 * serves lookups from it. Once DownloadedSpreadsheetData reports its spreadsheets loaded, the
 * sheet comes from a saved file or from the downloaded data. Before that, it comes from a minimal
 * sheet under Resources/Localization. LoadLocalLanguages and LoadLanguages each run once, keyed on
 * separate flags, so the minimal sheet can serve at startup and the full one can replace it later.
 * ChangeLanguage reloads for a new language and raises OnLanguageChanged, which localized labels
 * listen to.
 */
using System.Collections.Generic;
using UnityEngine;
using FenvaLin;
using FenvaLin.FileManagement;
using Belvinia;
using FenvaLin.ResourcesManagement;
using System.IO;
using FenvaLin.Player;
using System;

namespace FenvaLin.Localization
{
	public class LocalizationManager : Singleton<LocalizationManager>
	{
		#region Variables

		/// <summary>
		/// The name of the localization spreadsheet.
		/// </summary>
		private  const string LOCALIZATION_SPREADSHEET_NAME = "fenvalin2016_localization";
        private const string MINIMAL_LOCALIZATION_SPREADSHEET_NAME = "fenvalin2016_minimal_localization";

		/// <summary>
		/// The translations mapping - a keyword and it`s corresponding translation for the current language
		/// </summary>
		private Dictionary<string, string> translations = new Dictionary<string, string>();

		[SerializeField]
		private Language currentLanguage;

		[SerializeField]
		private bool languagesLoaded;
		[SerializeField]
		private bool localLanguagesLoaded;

		#endregion

		#region Properties

		public Language CurrentLanguage
		{
			get{ return currentLanguage; }
		}

		public string CurrentLanguageAsString
		{
			get{ return currentLanguage.ToString(); }
		}

		#endregion


		/// <summary>
		/// Initialize localization
		/// </summary>
		public void LoadLanguages()
		{
            // Runs once, and only after the downloaded spreadsheets are loaded; earlier calls do
            // nothing and leave the flag false so a later call can succeed.
            if ( !this.languagesLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded )
			{
				this.languagesLoaded = true;

				this.currentLanguage = GetDeviceLanguage();
                LoadLanguageSpreadsheet( LoadAvailableLanguageData() );

                DownloadedSpreadsheetData.RemoveSpreadsheet( LOCALIZATION_SPREADSHEET_NAME );
			}
		}

        /// <summary>
		/// Initialize localization local
		/// </summary>
        public void LoadLocalLanguages()
        {
            // Independent of languagesLoaded, so this can run first and LoadLanguages can still
            // load the full sheet later.
            if ( !this.localLanguagesLoaded )
            {
                this.localLanguagesLoaded = true;

                this.currentLanguage = GetDeviceLanguage();
                LoadLanguageSpreadsheet( LoadAvailableLanguageData() );
            }
        }


		/// <summary>
		/// Gets a localized string by the given key.
		/// </summary>
		/// <param name="key">The localization key used for obtaining the corresponding translation</param>
		/// <returns>String that represents the translated text</returns>
		public string GetLocalizedString( string key )
		{
			// A missing key logs a warning and returns the key itself, so an untranslated id shows
			// on screen as its id instead of failing.
			if (translations.ContainsKey(key)) 
			{
				return translations[key];
			}

            Helpers.AssertWarning( false, "[LocalizationManager] Translations dont contains key: " + key + ", translations count: " + translations.Count.ToString() );
			return key;
		}

		/// <summary>
		/// Changes the language to the one in the newLanguage parameter
		/// </summary>
		/// <param name="newLanguage">The language to change to</param>
		/// <param name="force">Indicates to force apply the new language.</param>
		public void ChangeLanguage(Language newLanguage, bool force = false)
		{
			// The reload is skipped when the language is unchanged unless force is set, and
			// listeners are notified only when a reload happened.
			if (!currentLanguage.Equals(newLanguage) || force )
			{
				translations.Clear();

				currentLanguage = newLanguage;
                LoadLanguageSpreadsheet( LoadAvailableLanguageData() );

				if (OnLanguageChanged != null)
				{
					OnLanguageChanged();
				}
			}
		}

		private List<object> LoadAvailableLanguageData()
        {
            // Sources are tried in order: a file saved through FileManager, then the downloaded
            // copy, and before downloads the minimal bundled sheet.
            if ( DownloadedSpreadsheetData.SpreadsheetsLoaded )
            {
                if ( FileManager.Instance.FileExists( LOCALIZATION_SPREADSHEET_NAME ) )
                {
                    byte[] buffer = FileManager.Instance.LoadFile( LOCALIZATION_SPREADSHEET_NAME );
                    // Bytes are decoded as UTF-16 little-endian (Encoding.Unicode), then parsed as
                    // a JSON array of rows.
                    string response = System.Text.Encoding.Unicode.GetString( buffer );
                    return JSONConverter.ToObject( response ) as List<object>;
                }
                else
                {
                    return DownloadedSpreadsheetData.LoadSpreadsheet( LOCALIZATION_SPREADSHEET_NAME );
                }
            }
            else
            {
                return this.LoadSpreadsheetFromResourcesDirectory( Path.Combine( "Localization", MINIMAL_LOCALIZATION_SPREADSHEET_NAME ) );
            }
		}

        private List<object> LoadSpreadsheetFromResourcesDirectory( string path )
        {
            // The text asset must exist at this Resources path; otherwise localizationData is null
            // and reading its bytes throws.
            TextAsset localizationData = Resources.Load( path ) as TextAsset;
            string response = System.Text.Encoding.Unicode.GetString( localizationData.bytes );
            return JSONConverter.ToObject( response ) as List<object>;
        }

		private Language GetDeviceLanguage()
		{
			// Application.systemLanguage names are upper-cased to match ParseLanguage, e.g.
			// SystemLanguage.French becomes "FRENCH".
			return ParseLanguage( Application.systemLanguage.ToString().ToUpper() );
		}

		private void UpdateLanguage()
		{
			Language newLanguage = GetDeviceLanguage();
			if ( newLanguage != Language.UNDEFINED )
			{
                // Forced so the sheet is reloaded and listeners are notified even when the
                // language is the same.
                ChangeLanguage( newLanguage, true );
			}
		}

		public delegate void LanguageChange();

		public event LanguageChange OnLanguageChanged;

		private void LoadLanguageSpreadsheet( List<object> localizationsSpreadsheet )
		{
			translations = new Dictionary<string, string>();
			// Each row is a dictionary with an "id" key and one column per Language name. A row
			// missing either key makes this throw, and so does an id seen twice, since Add rejects
			// duplicates.
			for (int inx = 0; inx < localizationsSpreadsheet.Count; inx++) 
			{
				Dictionary<string, object> ResultRow = localizationsSpreadsheet[inx] as Dictionary<string, object>;
				translations.Add(ResultRow["id"].ToString(), ResultRow[CurrentLanguage.ToString()].ToString());
			}
		}

		private Language ParseLanguage(string language)
		{
			Language languageValue = Language.UNDEFINED;
			switch(language)
			{
			case "ENGLISH":
			languageValue = Language.ENGLISH;
			break;
			case "FRENCH":
			languageValue = Language.FRENCH;
			break;
			case "DANISH":
			languageValue = Language.DANISH;
			break;
			case "GERMAN":
			languageValue = Language.GERMAN;
			break;
			case "NORWEGIAN":
			languageValue = Language.NORWEGIAN;
			break;
			case "ITALIAN":
			languageValue = Language.ITALIAN;
			break;
			case "POLISH":
			languageValue = Language.POLISH;
			break;
			case "PORTUGUESE":
			languageValue = Language.PORTUGUESE;
			break;
			case "SPANISH":
			languageValue = Language.SPANISH;
			break;
			// Any unlisted language name falls back to ENGLISH, so this method never returns
			// UNDEFINED.
			default:
			languageValue = Language.ENGLISH;
			break;
			}

			return languageValue;
		}
	}
}
