using UnityEngine;

namespace MyClasses
{
    public static class MyAssetManager
    {
        private static Material grayScale;

        /// <summary>
        /// The material that greys out a disabled button.
        /// </summary>
        public static Material Get2DGrayScale()
        {
            if (grayScale == null)
            {
                grayScale = Resources.Load<Material>("Materials/2DGrayScale");
            }
            return grayScale;
        }
    }
}
