using System.IO;
using System.Reflection;

namespace Charting
{
    /// <summary>
    /// Decodes the chart's embedded payloads through the decoder of the Bindings assembly
    /// (Bindings.AssemblyIdentityHelper.ReadEncodedStream), which is internal there.
    /// </summary>
    internal static class ResourceStreamHelper
    {
        internal static byte[] LoadPayload(long flags, Stream stream)
        {
            MethodInfo decoder = Assembly.Load("Bindings").GetType("Bindings.AssemblyIdentityHelper")
                .GetMethod("ReadEncodedStream", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                return (byte[])decoder.Invoke(null, new object[] { (sbyte)flags, stream });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
