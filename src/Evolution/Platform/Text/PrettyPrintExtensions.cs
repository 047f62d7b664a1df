using Minimod.PrettyPrint;

namespace Evolution.Platform.Text
{
    /// <summary>
    /// Low touch helper methods to use <see cref="PrettyPrintMinimod"/>. Just
    /// call them to get the report as text.
    /// </summary>
    public static class PrettyPrintExtensions
    {
        /// <summary>
        /// Builds a simple report of the object.
        /// </summary>
        /// <typeparam name="T">The type of the object we are printing</typeparam>
        /// <param name="me">The object to pretty print</param>
        /// <returns>A text with how the object looks like</returns>
        public static string PrintReport<T>(this T me)
        {
            // As an extension on any T, this also runs for a null reference; PrettyPrintMinimod
            // alone decides what the report then says.
            return PrettyPrintMinimod.PrettyPrint(me);
        }
    }
}
