/*
 * Decodes PNG bytes into an existing Texture2D by finding the static
 * ImageConversion.LoadImage(Texture2D, byte[]) through reflection and caching it in a static
 * field, or logs a warning if it is missing.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace NorvaDor
{
    internal static class PngLoader
    {
        private static MethodInfo loadImage;

        public static void Load(Texture2D tex, byte[] png)
        {
            if (loadImage == null)
            {
                // LoadImage lives on ImageConversion in newer Unity versions.
                var type = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                if (type != null)
                    loadImage = type.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            }
            // A failed lookup is not cached, so every later call searches again and logs again.
            if (loadImage == null)
            {
                // Without a PNG decoder the texture stays blank.
                CasinoPlugin.Log.LogWarning("ImageConversion.LoadImage not found; slot art will be blank.");
                return;
            }
            loadImage.Invoke(null, new object[] { tex, png });
        }
    }
}
