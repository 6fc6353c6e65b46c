// The Gameplay scene as the host builds it (the race controller, its prefabs and UI, the pre-race screen).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Gameplay: the GameplayController (its prefabs, cameras and UI prefab as placeholders), the pre-race GameLoaderScreen
        /// under a plain ScreenManager, and the TutorialUI.
        /// </summary>
        public static void BuildGameplay()
        {
            GameObject gameplay = Root("GameplayController");
            Add(gameplay, "GameplayController");
            GameObject canvas = Root("GameplayCanvas");
            Component screens = Add(canvas, "ScreenManager");
            Component loaderScreen = AddChild(canvas, "GameLoaderScreen", "GameLoaderScreen");
            if (screens != null && loaderScreen != null) SetList(screens, "screenList", new[] { loaderScreen });
            Add(Root("TutorialUI"), "TutorialUI");
        }
    }
}
