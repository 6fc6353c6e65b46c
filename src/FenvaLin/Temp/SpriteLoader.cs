/*
 * On ButtonClick, starts the bundle loader and, once loading finishes, shows a 100 by 100 sprite
 * cut from the loaded texture's bottom-left corner.
 */
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;

namespace FenvaLin.Temp
{
	public class SpriteLoader : MonoBehaviour
	{
		public BelviniaBundleImageLoader loader;
		public Image image;
		
		public void ButtonClick()
		{
			loader.StartLoading(()=>{
				image.sprite = Sprite.Create((Texture2D)loader.LoadedTexture, new Rect(0, 0, 100, 100), Vector2.zero);
			});
		}
	}
}
