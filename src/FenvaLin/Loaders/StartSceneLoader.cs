/*
 * Drives the start scene's loading screen on top of the inherited Loader sequence. Awake wires
 * BelviniaManager's network, server and disk-space callbacks to popups. Update mirrors the
 * inherited progress into a slider and a step counter with a localized description, and
 * OnLoadingDone picks the next scene. StartNewLoading hooks each file-loading step's downloader so
 * the download panel appears only once downloading begins, and a restored connection retries that
 * step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using FenvaLin.Loaders.Behaviours;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using TMPro;
using Belvinia;

namespace FenvaLin.Loaders
{
    public class StartSceneLoader : Loader
    {
		#region Variables

		[Header("Start Scene")]
		public BelviniaBundleSceneLoader loginSceneLoader;
		public BelviniaBundleSceneLoader mainMenuSceneLoader;
		public Slider LoadingProgressBar;
		public TextMeshProUGUI progressText;
		public TextMeshProUGUI progressDescriptionText;
        public GameObject ServerErrorPopup;
        public GameObject NoInternetPopup;
        public GameObject downloadPanel;

        private NoSpaceAvailableModalController _NoSpaceAvailablePopup;
        private DownloadAssetsModalController _DownloadAssetsModal;

        /// <summary>
        /// Last step number shown; it starts at -1 so the first Update, whose rounded step is zero
        /// or more, always writes the texts.
        /// </summary>
        private int progressStep = -1;

        /// <summary>
        /// Fetched lazily from ModalManager on first use; while the manager is missing it stays
        /// null and is looked up again on the next access, so callers must allow null.
        /// </summary>
        private NoSpaceAvailableModalController NoSpaceAvailablePopup
        {
            get
            {
                if ( _NoSpaceAvailablePopup == null && ModalManager.Instance != null )
                {
                    _NoSpaceAvailablePopup = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>( "NoSpaceAvailableModal" );
                }
                return _NoSpaceAvailablePopup;
            }
        }

        private DownloadAssetsModalController DownloadAssetsModal
        {
            get
            {
                if ( _DownloadAssetsModal == null && ModalManager.Instance != null )
                {
                    _DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>( "DownloadAssetsModal" );
                }
                return _DownloadAssetsModal;
            }
        }

		#endregion

		#region MonoBehaviour

        public void Awake()
        {
            // Handlers are assigned with = rather than +=, so any handler set earlier on the
            // shared manager is replaced, and the download-started one is cleared entirely.
            // BelviniaManager.Instance must already exist when Awake runs.
            BelviniaManager.Instance.OnDownloadStarted = null;
            BelviniaManager.Instance.OnNoFreeSpaceOnDevice = ShowNoSpaceAvailablePopup;
            // Stays hidden until OnDownloadingStart fires from a files-loading step.
            downloadPanel.SetActive( false );
            BelviniaManager.Instance.OnInternetConnectionRestored = OnConnectionRestored;
            BelviniaManager.Instance.OnSessionExpiredException = OnServerError;
            BelviniaManager.Instance.OnInternetConnectionLost = OnConnectionLost;
            BelviniaManager.Instance.OnServerBusyErrorException = OnServerError;
            BelviniaManager.Instance.OnServerErrorException = OnServerError;
        }

		private void Update()
		{
			if ( LoadingProgressBar != null )
			{
				LoadingProgressBar.value = ProcessProgress;
			}

			// Maps fractional progress onto a whole step, e.g. progress 0.5 with 6 behaviours
			// gives 3 and shows "[3/6]".
			int progressStep = Mathf.RoundToInt( ProcessProgress * TotalBehaviours );
			// The texts and localization lookups run only when the step changes; the slider above
			// still updates every frame.
			if ( progressStep == this.progressStep )
			{
				return;
			}

			if ( progressText != null )
			{
                progressText.text = string.Format( "[{0}/{1}]", progressStep, TotalBehaviours);
                
				// With no current behaviour the launching message is shown instead of a step
				// description.
				LoadingBehaviour behaviour = CurrentBehavior;
				if ( behaviour != null )
				{
                    progressDescriptionText.text = LocalizationManager.Instance.GetLocalizedString( behaviour.DisplayableDescriptionLocalizationID );
				}
				else
				{
					progressDescriptionText.text = LocalizationManager.Instance.GetLocalizedString( "ID_LOADING_STEP_LAUNCHING" );
				}

				this.progressStep = progressStep;
			}
		}

        private void OnServerError()
        {
            if ( ServerErrorPopup != null )
            {
                ServerErrorPopup.SetActive( true );
            }
        }

        private void OnConnectionLost()
        {
            if ( NoInternetPopup != null )
            {
                NoInternetPopup.SetActive( true );
            }
        }

        private void OnConnectionRestored()
        {
            if ( NoInternetPopup != null )
            {
                NoInternetPopup.SetActive( false );
            }

            // Only a files-loading step is retried; any other step carries on unchanged once the
            // popup is hidden.
            if ( CurrentBehavior is FilesLoading )
            {
                ( CurrentBehavior as FilesLoading ).Retry();
            }
        }

		#endregion

		
		/// <summary>
		/// Runs the loading process.
		/// </summary>
		public override void RunLoadingProcess()
		{
			base.RunLoadingProcess();
		}

        /// <summary>
        /// Raises the on loading done event.
        /// </summary>
        protected override void OnLoadingDone()
		{
			base.OnLoadingDone();

            // A null or empty team name sends the player to the login scene. Otherwise static-data
            // download checking is flagged in PlayerPrefs and Globals, the login scene's bundle is
            // unloaded, and the main menu scene loads.
            if ( String.IsNullOrEmpty( PlayerProfile.Instance.UniqueTeamName ) )
            {
                loginSceneLoader.StartLoading();
            }
            else
            {
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE);
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY", "200");
                Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
                AssetBundleManager.Instance.UnloadAssetBundle( loginSceneLoader.SceneAssetBundleName, true );
                mainMenuSceneLoader.StartLoading();
            }
        }

        protected override void OnLoadFail( LoadingBehaviour loading, Exception ex )
        {
            base.OnLoadFail( loading, ex );
        }

        private void ShowNoSpaceAvailablePopup( ulong spaceNeeded, ulong spaceLeft )
        {
            if ( NoSpaceAvailablePopup != null )
            {
                NoSpaceAvailablePopup.Open( spaceNeeded, spaceLeft );
            }
        }

        protected override void StartNewLoading( LoadingBehaviour loader )
        {
            FilesLoading filesLoading = loader as FilesLoading;
            if ( filesLoading != null )
            {
                // Replaces any earlier start callback on this downloader.
                filesLoading.groupDownloader.OnDownloadingStart = OnDownloadingStart;
            }

        }

        void OnDownloadingStart( global::FenvaLin.ResourcesManagement.Loading.BelviniaFileGroupDownloader obj )
        {
            downloadPanel.SetActive( true );
        }
	}
}
