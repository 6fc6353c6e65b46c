/*
 * Chooses which top and bottom HUD panels appear for the current screen. Each LinkedHUD pairs a
 * panel with the screens it serves. On its first call, updateHUD builds: it hides every panel and
 * registers the level-update callback. It then shows, in each list, the entry listing the current
 * screen and hides the previous one. Both updateHUD and refresh update the level label, the
 * progress ring and the bike-upgrade marker from game-wide singletons.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MainHUD : MonoBehaviour
{
    [Serializable]
    public class LinkedHUD
    {
        public Animator topPanelAnimator;
        public RectTransform topPanelContainer;
        public List<AbstractScreen> screens;
        public CurrencyController CurrencyController;
        public string label;

        public void Show()
        {
            topPanelContainer.gameObject.SetActive(true);
            if (topPanelAnimator != null)
                topPanelAnimator.Play("transitionIn");
            RefreshCurrency();
        }

        public void RefreshCurrency()
        {
            if (CurrencyController != null)
                CurrencyController.RefreshCurrency();
        }

        public void Hide()
        {
            // Unity's object truthiness skips an unassigned or destroyed container.
            if (topPanelContainer)
                topPanelContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fill of the ring at zero progress; progress scales the rest of the ring up to 1.
    /// </summary>
    private const float PROFILE_FILL_BEGIN = 0.14f; 
    
    public GameObject BikeUpgradePossibleRedExclamation;

    public LinkedHUD currentHUDTop;
    public LinkedHUD currentHUDBottom;
    
    public List<LinkedHUD> linkedHUDTop;
    public List<LinkedHUD> linkedHUDBottom;

    /// <summary>
    /// Set by Build, which updateHUD runs on its first call only.
    /// </summary>
    private bool isBuilt;
    
    public TMPro.TextMeshProUGUI LabelLevel;
    
    public Image profileIcon;

    /// <summary>
    /// Only hides the panel; currentHUDBottom stays set so showBottomHUD can bring it back.
    /// </summary>
    internal void hideBottomHUD()
    {
       if (currentHUDBottom != null) 
           currentHUDBottom.Hide();
    }

    internal void showBottomHUD()
    {
        if (currentHUDBottom != null) 
            currentHUDBottom.Show();
    }

    void Build()
    {
        // Lets the profile refresh the level label and ring whenever it reports a level change.
        Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerStateData.updateProfileLevelCallback = UpdateProfileLevelInfo;
        
        // With both current entries cleared, the next matches go through the null branch and are
        // shown.
        currentHUDTop = null;
        currentHUDBottom = null;
        
        for(int I=0; I < linkedHUDTop.Count; I++)
            linkedHUDTop[I].Hide();
        
        for(int I=0; I < linkedHUDBottom.Count; I++)
            linkedHUDBottom[I].Hide();
        
        isBuilt = true;
    }

    public void hideHUD()
    {
        if (currentHUDTop != null) 
            currentHUDTop.Hide();
        
        if (currentHUDBottom != null) 
            currentHUDBottom.Hide();
    }

    public void refresh()
    {
        if (currentHUDBottom != null)
            currentHUDBottom.RefreshCurrency();

        if (currentHUDTop != null)
            currentHUDTop.RefreshCurrency();
        
        UpdateProfileLevelInfo();
        UpdateBikeNotification();
    }

    private void UpdateBikeNotification()
    {
        var playerBike = Singleton<GameDataManager>.Instance.PlayerStateData.BikeData;
        // The marker is active exactly when the static bike data reports the player's bike as
        // upgradable.
        BikeUpgradePossibleRedExclamation.SetActive(Singleton<GameDataManager>.Instance.BikeStaticData.CanBeUpgraded(playerBike));
    }

    private void UpdateProfileLevelInfo()
    {
        LabelLevel.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerStateData.Level.ToString();

        // Example: progress 0.5 gives 0.14 + 0.5 × 0.86 = 0.57.
        profileIcon.fillAmount = PROFILE_FILL_BEGIN + Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerStateData.LevelProgress * (1f - PROFILE_FILL_BEGIN);
    }

    public void updateHUD(AbstractScreen currentScreen)
    {
        if (!isBuilt) Build();

        UpdateProfileLevelInfo();
        UpdateBikeNotification();

        // Every matching entry is handled, so if a screen appears in several entries, the last
        // match ends up current. If no entry lists the screen, the current panel stays as it is.
        for (int I=0; I < linkedHUDTop.Count; I++)
            if (linkedHUDTop[I].screens.Contains(currentScreen))
            {
                if (currentHUDTop != null)
                {
                    // Switching entries hides the old panel before showing the new one.
                    // Reselecting the same entry shows it again, which replays its transition
                    // animation and refreshes currency.
                    if (currentHUDTop != linkedHUDTop[I])
                    {
                        currentHUDTop.Hide();
                        linkedHUDTop[I].Show();

                        currentHUDTop = linkedHUDTop[I];
                    }
                    else
                    {
                        currentHUDTop = linkedHUDTop[I];
                        currentHUDTop.Show();
                    }
                }
                else
                {
                    currentHUDTop = linkedHUDTop[I];
                    currentHUDTop.Show();
                }
            }

        // Uses the same selection rule as the top list, applied independently.
        for (int I=0; I < linkedHUDBottom.Count; I++)
            if (linkedHUDBottom[I].screens.Contains(currentScreen))
            {
                if (currentHUDBottom != null)
                {
                    if (currentHUDBottom != linkedHUDBottom[I])
                    {
                        currentHUDBottom.Hide();
                        linkedHUDBottom[I].Show();

                        currentHUDBottom = linkedHUDBottom[I];
                    }
                    else
                    {
                        currentHUDBottom = linkedHUDBottom[I];
                        currentHUDBottom.Show();
                    }
                }
                else
                {
                    currentHUDBottom = linkedHUDBottom[I];
                    currentHUDBottom.Show();
                }
            }
    }
}
