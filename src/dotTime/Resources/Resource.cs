using System.Drawing;

namespace dotTime.Resources.Icons
{
    public enum Icon
    {
        ModFeedback16x16,
        NetBikiniBarchart32X32
    }
}

namespace dotTime.Resources
{
    public enum IconSizes
    {
        Size16,
        Size32
    }

    public static class Resource
    {
        /// <summary>
        /// The program's art is not here: each icon is a blank placeholder of its size.
        /// </summary>
        public static System.Drawing.Icon GetIcon(Icons.Icon icon, IconSizes size = IconSizes.Size32)
        {
            var pixels = size == IconSizes.Size16 ? 16 : 32;
            using (var bitmap = new Bitmap(pixels, pixels))
                return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
