/*
 * Joins path segments by folding them left to right through Path.Combine from an empty start. A
 * rooted segment drops all earlier ones, and passing no segments yields an empty string.
 */
using System.IO;

namespace Jalnetia.IO
{
    public sealed class PathUtils
    {
        public PathUtils()
        {
        }

        /// <summary>
        /// Combine any number of paths
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string Combine(params string[] parts)
        {
            string fullPath = "";
            foreach (string part in parts)
            {
                fullPath = Path.Combine(fullPath, part);
            }

            return fullPath;
        }
    }
}
