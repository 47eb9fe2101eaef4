using System.Text;

namespace Ralretix.Engine
{
    public static class Encript
    {
        /// <summary>
        /// The API takes the sale id as the hex of its UTF-8 text: "125" gives "313235".
        /// </summary>
        public static string StringToHex(string text)
        {
            var hex = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(text))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
