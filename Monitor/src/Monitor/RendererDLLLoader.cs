using System;
using System.Reflection;

namespace Monitor
{
    /// <summary>
    /// Loads the Direct3D renderer assembly (DxRenderer) and creates its surface; null when it
    /// cannot be loaded.
    /// </summary>
    static class RendererDLLLoader
    {
        internal static ID3DImageSurface LoadDll()
        {
            try
            {
                Assembly assembly = Assembly.Load("DxRenderer");
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (!type.IsAbstract && typeof(ID3DImageSurface).IsAssignableFrom(type))
                        return (ID3DImageSurface)Activator.CreateInstance(type);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
