/*
 * Carries a single integer version number and no other state.
 */
namespace FileHandler.DCTArchiveFile.DTO
{
   public sealed class VersionInfo
   {
      public int Version { get; set; }
   }
}
