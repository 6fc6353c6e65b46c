/*
 * Fills a credits list once, when the component starts. A fixed, ordered list of localization keys
 * becomes one instantiated line per key, and each line shows the localized string for its key.
 * Each line is appended under ListContainer. The text of the key picks the prefab: keys containing
 * TEXT use PrefabTitleLine and every other key uses PrefabLine.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoModalController : MonoBehaviour {
     /// <summary>
     /// Prefab for every key that does not contain TEXT. It needs a TextMeshProUGUI somewhere in
     /// its hierarchy, because Start writes the localized string into the first one it finds.
     /// </summary>
     public GameObject PrefabLine;
     /// <summary>
     /// Prefab for keys containing TEXT, such as ID_CREDITS_TEXT_3. It has the same TextMeshProUGUI
     /// requirement as PrefabLine.
     /// </summary>
     public GameObject PrefabTitleLine;

     /// <summary>
     /// Parent of every instantiated line. Each new line becomes its last child, so the display
     /// order follows the order in which keys are added below.
     /// </summary>
     public RectTransform ListContainer;

     void Start () {
          List<string> tmpList = new List<string>();

          // Keys are added in display order: header and contact entries first, then two titled
          // groups of label/text pairs, numbered 1 to 4 and 5 to 15.
          tmpList.Add("ID_CREDITS_BIG_TITLE");
          tmpList.Add("ID_CREDITS_BIG_LABEL");
          tmpList.Add("ID_CREDITS_CONTACT_TITLE");
          tmpList.Add("ID_CREDITS_CONTACT_LABEL");
          tmpList.Add("ID_CREDITS_START_TITLE");

          tmpList.Add("ID_CREDITS_TITLE_1");
          tmpList.Add("ID_CREDITS_LABEL_1");
          tmpList.Add("ID_CREDITS_TEXT_1");
          tmpList.Add("ID_CREDITS_LABEL_2");
          tmpList.Add("ID_CREDITS_TEXT_2");
          tmpList.Add("ID_CREDITS_LABEL_3");
          tmpList.Add("ID_CREDITS_TEXT_3");
          tmpList.Add("ID_CREDITS_LABEL_4");
          tmpList.Add("ID_CREDITS_TEXT_4");

          tmpList.Add("ID_CREDITS_TITLE_2");
          tmpList.Add("ID_CREDITS_LABEL_5");
          tmpList.Add("ID_CREDITS_TEXT_5");
          tmpList.Add("ID_CREDITS_LABEL_6");
          tmpList.Add("ID_CREDITS_TEXT_6");
          tmpList.Add("ID_CREDITS_LABEL_7");
          tmpList.Add("ID_CREDITS_TEXT_7");
          tmpList.Add("ID_CREDITS_LABEL_8");
          tmpList.Add("ID_CREDITS_TEXT_8");
          tmpList.Add("ID_CREDITS_LABEL_9");
          tmpList.Add("ID_CREDITS_TEXT_9");
          tmpList.Add("ID_CREDITS_LABEL_10");
          tmpList.Add("ID_CREDITS_TEXT_10");
          tmpList.Add("ID_CREDITS_LABEL_11");
          tmpList.Add("ID_CREDITS_TEXT_11");
          tmpList.Add("ID_CREDITS_LABEL_12");
          tmpList.Add("ID_CREDITS_TEXT_12");
          tmpList.Add("ID_CREDITS_LABEL_13");
          tmpList.Add("ID_CREDITS_TEXT_13");
          tmpList.Add("ID_CREDITS_LABEL_14");
          tmpList.Add("ID_CREDITS_TEXT_14");
          tmpList.Add("ID_CREDITS_LABEL_15");
          tmpList.Add("ID_CREDITS_TEXT_15");

          for (var i = 0; i < tmpList.Count; i++) {
               GameObject tmpLineGameObject = PrefabLine;
               // A substring test on the key. ID_CREDITS_TEXT_7 contains TEXT and switches to
               // PrefabTitleLine, while titles and labels keep PrefabLine.
               if (tmpList[i].Contains("TEXT")) {
                    tmpLineGameObject = PrefabTitleLine;
               }
               GameObject tmpLine = GameObject.Instantiate(tmpLineGameObject);
               // The text goes into the first TextMeshProUGUI found on the instance or its
               // children. If a prefab has none, this line throws and the remaining keys are not
               // built.
               tmpLine.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(tmpList[i]);
               // Passing false for worldPositionStays keeps the prefab's local layout values, so
               // placement is decided under the container rather than by the world position of the
               // instance.
               tmpLine.transform.SetParent(ListContainer, false);
          } // for
     } // Start

     void Update () {
     }
}
