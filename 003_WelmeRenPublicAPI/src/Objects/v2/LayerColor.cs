/*
 * Mutable RGB color for layers, created as black, from three bytes, or by copying another
 * instance's channels.
 */
using WelmeRen.PublicAPI.Currency.v2;

namespace WelmeRen.PublicAPI.Objects.v2
{
    public class LayerColor : ILayerColor
    {
        public LayerColor()
        {
            Red = Green = Blue = 0;
        }
        public LayerColor(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
        /// <summary>
        /// Reads other's channels with no null check, so passing null throws
        /// NullReferenceException.
        /// </summary>
        public LayerColor(LayerColor other)
        {
            Red = other.Red;
            Green = other.Green;
            Blue = other.Blue;
        }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }
}
