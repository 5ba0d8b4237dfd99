using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RENBERA.Utils.Services.Serialization
{
    /// <summary>
    /// Saves an object graph to a file and reads it back, in the binary formatter's form.
    /// </summary>
    public static class BinarySerializationHelper
    {
        public static void Save(string filePath, object graph)
        {
            using (FileStream stream = File.Create(filePath))
            {
                new BinaryFormatter().Serialize(stream, graph);
            }
        }

        public static T Open<T>(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
