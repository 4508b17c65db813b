using System.Drawing;
using System.Windows.Forms;

namespace LansaRio.Tests
{
    public static class Screen
    {
        /// <summary>
        /// The colour of a status light: "Green", "Red", or "None".
        /// </summary>
        public static string Light(PictureBox light)
        {
            if (light.Image == null)
            {
                return "None";
            }
            Color color = ((Bitmap)light.Image).GetPixel(light.Image.Width / 2, light.Image.Height / 2);
            return color.G > color.R ? "Green" : "Red";
        }
    }
}
