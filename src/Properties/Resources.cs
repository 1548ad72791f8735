/*
 * Loads the connect-button images from PNG files embedded in the assembly; every property read
 * builds a new Bitmap from the resource stream.
 */
using System.Drawing;

namespace GarveLix.Properties
{
    /// <summary>
    /// 连接按钮的图片：C1 已连接，C2 未连接
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap C1 => Load("C1");
        internal static Bitmap C2 => Load("C2");

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("GarveLix.Properties." + name + ".png"));
        }
    }
}
