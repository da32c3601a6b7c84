/*
 * Write-only properties that put a loaded sprite or texture on whichever display component this
 * GameObject carries, so one loader can fill different kinds of objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WFrame
{
    public class PreloadKit : MonoBehaviour
    {
        public BasePageManager.Asset assetInfo;

        public Sprite loadSprite
        {
            set
            {
                SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
                if (spriteRenderer)
                {
                    spriteRenderer.sprite = value;
                }
                // When a SpriteRenderer and an Image are both present, both get the sprite.
                Image image = GetComponent<Image>();
                if (image)
                {
                    image.sprite = value;
                }
            }
        }

        public Texture2D loadTexture
        {
            set
            {
                RawImage rawImage = GetComponent<RawImage>();
                if (rawImage)
                {
                    rawImage.texture = value;
                    // A RawImage takes precedence, and a Renderer on the same object is then left
                    // unchanged.
                    return;
                }
                Renderer render = GetComponent<Renderer>();
                if (render)
                {
                    render.material.mainTexture = value;
                }
            }
        }
    }
}
