using System;
using System.IO;

namespace FileHandler
{
  public static class FileBuffer
  {
    /// <summary>
    /// Checks in the directory for all files with the same name but with different indexes.
    /// Returns a path combined with the next file index.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static string GetNextIndexedFilePath(string filePath)
    {
      string path = Path.GetDirectoryName(filePath);
      int highestIndex = ConstantsBase.GetHandlerConstant(444);

      string[] allfoundFiles = Directory.GetFiles(path);
      foreach (string file in allfoundFiles)
      {
          int index = ConstantsBase.GetHandlerConstant(452);
          string strIndex = file.Replace(filePath.Replace(Path.GetExtension(filePath), ""), ""); // take out the filename without extension, and extension
          strIndex = strIndex.Replace(Path.GetExtension(filePath), "");
          if (int.TryParse(strIndex, out index))
          {
            highestIndex = index > highestIndex ? index : highestIndex;
          }
      }
      highestIndex += ConstantsBase.GetHandlerConstant(460);
      return Path.Combine(path, Path.GetFileNameWithoutExtension(filePath) + highestIndex.ToString() + Path.GetExtension(filePath));
    }
  }
}
