using System.Data;
using System.Windows;
using System.Windows.Controls;

using System.Threading;

namespace App
{
    /// <summary>
    /// Wrapper for thread operations
    /// </summary>
    public static class ThreadStateHelper
    {
        /// <summary>
        /// Masks the given thread state with the configured set of flags
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static System.Threading.ThreadState MaskThreadState(System.Threading.ThreadState state)
        {
            // Keeps only the bits of state that are also set in the table value; every other flag
            // comes back cleared.
            return (System.Threading.ThreadState)((int)state & ConstantTable.GetInt32(2160));
        }
    }
}
