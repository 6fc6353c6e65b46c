/*
 * A MonoBehaviour progress window for file downloads that can switch between two downloaders: the
 * serialized wholeDownloader and a neededDownloader remembered from earlier ShowWindow calls.
 * ShowWindow sets the current downloader, picks which buttons to show and activates the window.
 * While a downloader is set, Update redraws the "done / total" label and slider every frame. The
 * mode-change methods abort the current download, show the window again for the other downloader
 * and restart it. AbortProcess runs the stored callback before HideWindow clears the state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.UI
{
    public class DownloadWindowScript : MonoBehaviour
    {
        #region UI
        [SerializeField]
        [Header("Window")]
        
        protected Text WindowLabel;
        [SerializeField]
        protected Slider ProgressBar;

        [SerializeField]
        [Header("Buttons")]
        
        protected GameObject AbortDownloadButton;
        [SerializeField]
        protected GameObject NeededDownloadButton;
        [SerializeField]
        protected GameObject WholeDownloadButton;

		[SerializeField]
		[Header("Downloaders")]
		protected FenvaLin.ResourcesManagement.Loading.BelviniaFileDownloader wholeDownloader;
        #endregion

        /// <summary>
        /// Picks the button set that ShowButtons enables: WholeDownloadMode shows only the
        /// needed-download button, NeededDownloadMode shows the whole-download and abort buttons,
        /// and OnlyWholeMode shows only abort.
        /// </summary>
        public enum ButtonVisibility
        {
            WholeDownloadMode,
            NeededDownloadMode,
            OnlyWholeMode
        }

        /// <summary>
        /// Set only by ShowWindow in NeededDownloadMode with a downloader other than
        /// wholeDownloader; HideWindow keeps it, so ChangeModeToNeeded reuses the last one
        /// remembered.
        /// </summary>
        protected FenvaLin.ResourcesManagement.Loading.BelviniaFileDownloader neededDownloader;
        protected FenvaLin.ResourcesManagement.Loading.BelviniaFileDownloader currentDownloader;
        protected Action onAbort;


        #region Unity_events

        protected void Update()
        {
            // A Unity object is false here when null or destroyed, so the updates stop once
            // HideWindow clears currentDownloader.
            if (currentDownloader)
            {
                // The downloaded amount is progress times size, truncated to long; for example
                // progress 0.25 of 4000 bytes gives 1000.
                WindowLabel.text = String.Format("{0} / {1}",
                    Helpers.FormatFileSize((long)(currentDownloader.DownloadProgress * currentDownloader.DownloadSize)),
                    Helpers.FormatFileSize(currentDownloader.DownloadSize));
                ProgressBar.value = currentDownloader.DownloadProgress;
            }
        }
        #endregion


        /// <summary>
        /// Shows the given downloader with no abort callback.
        /// </summary>
        public void ShowWindow (FenvaLin.ResourcesManagement.Loading.BelviniaFileDownloader downloader)
        {
            ShowWindow(downloader, null, ButtonVisibility.NeededDownloadMode);
        }

        /// <summary>
        /// Always shows wholeDownloader with only the abort button.
        /// </summary>
        public void ShowWindow(Action onAbort)
        {
            ShowWindow(wholeDownloader, onAbort, ButtonVisibility.OnlyWholeMode);
        }

        /// <summary>
        /// Passing wholeDownloader shows the WholeDownloadMode buttons unless buttonVisibility
        /// is OnlyWholeMode.
        /// </summary>
        public void ShowWindow(FenvaLin.ResourcesManagement.Loading.BelviniaFileDownloader downloader, Action onAbort, ButtonVisibility buttonVisibility = ButtonVisibility.NeededDownloadMode)
        {
            // ShowButtons only enables buttons, so clearing all three first ensures only the
            // chosen set stays visible.
            HideButtons();
            currentDownloader = downloader;
            if (buttonVisibility == ButtonVisibility.NeededDownloadMode && downloader != wholeDownloader)
            {
                neededDownloader = downloader;
            }

            // Passing wholeDownloader in NeededDownloadMode turns the mode into WholeDownloadMode,
            // which shows only the needed-download button; any other downloader keeps the mode
            // that was passed.
            ShowButtons(downloader != wholeDownloader || buttonVisibility == ButtonVisibility.OnlyWholeMode ? buttonVisibility : ButtonVisibility.WholeDownloadMode);

            // Filled here as well as in Update so the first frame shows current values; downloader
            // must be non-null at this point.
            WindowLabel.text = String.Format("{0} / {1}",
                Helpers.FormatFileSize((long)(downloader.DownloadProgress * downloader.DownloadSize)),
                Helpers.FormatFileSize(downloader.DownloadSize));
            this.onAbort = onAbort;
            gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Deactivating the object stops Update, and clearing the fields makes the next ShowWindow
        /// start fresh; neededDownloader is kept.
        /// </summary>
        public void HideWindow()
        {
            gameObject.SetActive(false);
            currentDownloader = null;
            onAbort = null;
        }

        /// <summary>
        /// The running download is aborted before ShowWindow replaces currentDownloader, so the
        /// following Retry acts on neededDownloader.
        /// </summary>
        public void ChangeModeToNeeded()
        {
            Debug.Log("ChangeModeToNeeded");
            currentDownloader.Abort();
            ShowWindow(neededDownloader, onAbort, ButtonVisibility.NeededDownloadMode);
            currentDownloader.Retry();
        }

		/// <summary>
		/// After ShowWindow, currentDownloader is wholeDownloader; with a needed downloader
		/// remembered, the whole download runs with that downloader's done, fail and start
		/// handlers, otherwise it is simply retried.
		/// </summary>
		public void ChangeModeToWhole()
		{
            Debug.Log("ChangeModeToWhole");
            currentDownloader.Abort();
            ShowWindow(wholeDownloader, onAbort, ButtonVisibility.WholeDownloadMode);

            if (neededDownloader)
            {
                currentDownloader.RunDownloadingProcess(neededDownloader.OnDownloadingDone, neededDownloader.OnDownloadingFail,
                    neededDownloader.OnDownloadingStart);
            }
            else
            {
              currentDownloader.Retry();
            }
        }

        /// <summary>
        /// The callback runs before HideWindow clears it, so a second call before the next
        /// ShowWindow does not invoke it again.
        /// </summary>
        public void AbortProcess()
		{
			if (onAbort != null)
			{
				onAbort();
			}
			HideWindow();
		}

        /// <summary>
        /// The default case catches values outside the enum and shows only the abort button.
        /// </summary>
        protected void ShowButtons(ButtonVisibility visibility)
        {
            switch (visibility)
            {
                case ButtonVisibility.WholeDownloadMode:
                    NeededDownloadButton.SetActive(true);
                    break;
                case ButtonVisibility.NeededDownloadMode:
                    WholeDownloadButton.SetActive(true);
                    AbortDownloadButton.SetActive(true);
                    break;
                case ButtonVisibility.OnlyWholeMode:
                    AbortDownloadButton.SetActive(true);
                    break;
                default:
                    AbortDownloadButton.SetActive(true);
                    break;
            }
        }

        protected void HideButtons()
        {
            AbortDownloadButton.SetActive(false);
            NeededDownloadButton.SetActive(false);
            WholeDownloadButton.SetActive(false);
        }
    }
}
