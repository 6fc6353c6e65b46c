/*
 * Shows a modal with a progress bar and size label for its downloaders, and closes itself once
 * they finish. Update polls the downloaders every frame. The size getter sums their sizes and
 * writes the unit string, and the progress getter averages their fractions. Reaching full progress
 * empties the list and, if CloseAfterDownload is set, closes the modal. SetDownloader,
 * DownloadAllAssets and RetryDownload start or restart work, while Close and Abort cancel it, and
 * every path reads or clears the shared downloaders list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Loading;
using System.Linq;

using FenvaLin;

public class DownloadAssetsModalController : AbstractModalController
{
    public bool CloseAfterDownload = true;
    public Slider ProgressSlider;
    public TextMeshProUGUI DownloadSizeLabel;
    public GameObject DownloadAllAssetsPanel;
    public GameObject DownloadAllAssetsButton;

    protected List<IBelviniaDownloader> downloaders;
    protected string sizeUnit = "MB";

    protected float DownloadProgress
    {
        get
        {
            if (downloaders == null || downloaders.Count == 0)
                return 0;

            // Unweighted mean of each downloader's fraction, so two downloaders at 0.5 and 1.0
            // give 0.75 whatever their sizes.
            return downloaders.Sum(dl => dl.DownloadProgress) / downloaders.Count;
        }
    }

    protected float TotalSize
    {
        get
        {
            if (downloaders == null || downloaders.Count == 0)
                return 0;

            // Besides returning the formatted total, this getter overwrites sizeUnit through the
            // out parameter, so reading TotalSize is what keeps the label's unit current.
            return Helpers.FormatFileSize(downloaders.Sum(dl => dl.DownloadSize), out sizeUnit);
        }
    }

    void Awake()
    {
       FenvaLin.Localization.LocalizationManager.Instance.LoadLocalLanguages();
		downloaders = new List<IBelviniaDownloader> ();
    }

    public override void Open(Object param = null)
    {
        // The close button is hidden only while both tutorial flags are set, so no close button is
        // offered during that tutorial stage.
        if (TutorialController.GLOBAL_TUTORIAL && TutorialController.STAGE_TUTORIAL)
        {
            buttonClose.gameObject.SetActive(false);
        }
        else
        {
            buttonClose.gameObject.SetActive(true);
        }
        // Label, slider and confirm panel are reset only on the first open; a repeat Open while
        // already opened only updates the close button.
        if (!opened)
        {
            base.Open(param);

            DownloadSizeLabel.text = string.Empty;
            ProgressSlider.value = 0f;
            CloseDownloadAllAssetsPanel();
        }
    }

    void Update()
    {
        if (TotalSize > 0)
        {
            // The formatted total is cached because each TotalSize read recomputes the sum; the
            // slider ends up equal to DownloadProgress, e.g. 0.4 of 250 MB shows [100.00/250MB].
            float const_size = TotalSize;
            float const_actual_size = DownloadProgress * const_size;

            ProgressSlider.value = const_actual_size / const_size;
            DownloadSizeLabel.text = string.Format("[{0:F2}/{1}{2}]", const_actual_size, const_size, sizeUnit);

            // Finishing clears the list, so TotalSize drops to 0 and later frames skip this block.
            if (ProgressSlider.value >= 1)
            {
                DownloadFinished();
            }
        }
    }

    private void DownloadFinished()
    {
        downloaders.Clear();

        // base.Close is called directly, bypassing this class's Close, so no cancel sound, abort
        // or PrevScreen happens on success.
        if (CloseAfterDownload)
            base.Close(null);
    }

	public void SetDownloader(IBelviniaDownloader _downloader)
	{
        // After this clear the modal tracks only the given downloader, replacing any earlier one.
        downloaders.Clear();
		if (!downloaders.Contains (_downloader))
		{
			foreach (IBelviniaDownloader dl in downloaders) {
				if (dl != null) {
					foreach (string file in dl.FilesToLoad) {
						if (_downloader.FilesToLoad.Contains (file)) {
							_downloader.FilesToLoad.Remove (file);
						}
					}
				}

			}
			downloaders.Add (_downloader);

		} else {
			UnityEngine.Debug.LogError("DownloadAssetModalController - wanted to add downloader that is already on the list: " + (_downloader != null ? _downloader.ToString() : "NULL"));
		}
	}

    public override void Close(Object param = null)
    {
        Singleton<SoundManager>.Instance.PlaySound("CANCEL", false);

        // Downloads are aborted before base.Close, and the previous screen is shown last.
        Abort();

        base.Close(param);
        this.ScreenManager.PrevScreen();
    }

    protected void Abort()
    {
        // The list is emptied before the aborts, whose fail callbacks may call Abort again.
        List<IBelviniaDownloader> aborted = new List<IBelviniaDownloader>(downloaders);
        downloaders.Clear();
        foreach (IBelviniaDownloader dl in aborted)
        {
            dl.Abort();
        }
    }

    public override void onConfirm()
    {
        DownloadAllAssetsPanel.SetActive(true);
    }

    public void CloseDownloadAllAssetsPanel()
    {
        DownloadAllAssetsPanel.SetActive(false);
    }

    public void DownloadAllAssets()
    {
        CloseDownloadAllAssetsPanel();

        // A fresh component is added per call and destroyed in either callback, so each press gets
        // its own downloader.
        BelviniaAllBundleDownloader belviniaAllBundleDownloader = gameObject.AddComponent<BelviniaAllBundleDownloader>();


        if (DownloadAllAssetsButton != null)
        {
            DownloadAllAssetsButton.SetActive(false);
        }

        belviniaAllBundleDownloader.RunDownloadingProcess(
            () =>
            {
                DownloadFinished();
                Destroy(belviniaAllBundleDownloader);
            },
            (System.Exception exc) =>
            {
                UnityEngine.Debug.LogError("DownloadAssetsModalController - downloading all assets failed: " + exc);
                // On failure the button is shown again for another try, and Abort cancels any
                // downloaders still listed.
                if (DownloadAllAssetsButton != null)
                {
                    DownloadAllAssetsButton.SetActive(true);
                }
                Destroy(belviniaAllBundleDownloader);
                Abort();
            }
        );
    }

    public void RetryDownload()
    {
        // Attempt to redownload
        foreach (IBelviniaDownloader dl in downloaders)
        {
            // Every downloader is aborted first; only BelviniaFileDownloader instances are then
            // restarted, other kinds stay aborted.
            dl.Abort();
            if (dl is BelviniaFileDownloader)
            {
                ((BelviniaFileDownloader)dl).Retry();
            }
        }
    }
}
