/*
 * Coroutines that load an image from the streaming-assets folder through WWW and pass the caller
 * either a Texture2D or a Sprite built from it, named after the requested path; any load error
 * gives the callback null.
 */
using System;
using System.Collections;
using UnityEngine;

namespace WFrame
{
    public static class AssetKit
    {
        public static IEnumerator LoadTextureAsync(string path, Action<Texture2D> callBack)
        {
            WWW www = new WWW(FileUtil.streamingAssetPath + path);
            yield return www;

            Texture2D texture = null;
            if (www.error == null || www.error.Length == 0)
            {
                texture = www.texture;
                texture.name = path;
            }
            www.Dispose();

            if (callBack != null)
            {
                callBack(texture);
            }
        }

        public static IEnumerator LoadSpriteAsync(string path, Action<Sprite> callBack)
        {
            Sprite sprite = null;
            // Yielding the inner enumerator runs the whole texture load first, so sprite is
            // already set, or still null, when the callback below runs.
            yield return LoadTextureAsync(path, (texture) =>
            {
                if (texture != null)
                {
                    sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one * 0.5f, 100f, 0u, SpriteMeshType.FullRect);
                    sprite.name = path;
                }
            });

            if (callBack != null)
            {
                callBack(sprite);
            }
        }
    }
}
