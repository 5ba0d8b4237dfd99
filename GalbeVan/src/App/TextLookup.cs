/*
 * Resolves a text by group number and text number in the selected language. The constructor keeps
 * the provider's language-link file only if it has a specific table with four required columns.
 * Setting LanguageId picks that language's text file, or a fallback id's file. GetText and
 * GetUnitText differ only in which link column supplies the row index. Any missing file, match or
 * usable index yields null.
 */
namespace App {
 public class TextLookup {
  private const string ApplicationTextsTable = "ApplicationTexts";
  private const string ColumnR = "R";
  private const string ColumnT = "T";
  private const string TextsTable = "TEXTS";
  private const string TextColumn = "Text";
  private const string TextRColumn = "TEXTR";
  private const string UnitTextRColumn = "UNITTEXTR";
  private FileHandler.IApplicationTextProvider textProvider;
  private FileHandler.VDBFile textFile;
  private FileHandler.VDBFile languageLinkFile;
  private int languageId;
  public TextLookup(FileHandler.IApplicationTextProvider provider, int language) {
   textProvider = provider;
   // Assigning through the property runs LoadTextFile, so the text file is chosen during
   // construction.
   LanguageId = language;
   if (provider.LanguageLinkFile != null) {
    if (provider.LanguageLinkFile.FileContent.Tables.Contains(StringResources.ReadString(17970))) {
     if (provider.LanguageLinkFile.FileContent.Tables[StringResources.ReadString(17970)].Columns.Contains(StringResources.ReadString(18003))) {
      if (provider.LanguageLinkFile.FileContent.Tables[StringResources.ReadString(17970)].Columns.Contains(StringResources.ReadString(18006))) {
       if (provider.LanguageLinkFile.FileContent.Tables[StringResources.ReadString(17970)].Columns.Contains(StringResources.ReadString(17940))) {
        if (provider.LanguageLinkFile.FileContent.Tables[StringResources.ReadString(17970)].Columns.Contains(StringResources.ReadString(17951))) {
         languageLinkFile = provider.LanguageLinkFile;
        }
       }
      }
     }
    }
   }
  }
  private void LoadTextFile() {
   // If the requested language exists but its file lacks the table or column, textFile keeps its
   // earlier value. The fallback id is tried only when the requested id is absent.
   if (textProvider.DCTLanguages.ContainsKey(languageId)) {
    FileHandler.DCTLanguage language = textProvider.DCTLanguages[languageId];
    if (language.TextFile.FileContent.Tables.Contains(StringResources.ReadString(17929))) {
     if (language.TextFile.FileContent.Tables[StringResources.ReadString(17929)].Columns.Contains(StringResources.ReadString(191))) {
      textFile = language.TextFile;
      return;
     }
    }
   }
   else if (textProvider.DCTLanguages.ContainsKey(ResourceReader.ReadInt32(11521))) {
    FileHandler.DCTLanguage fallbackLanguage = textProvider.DCTLanguages[ResourceReader.ReadInt32(11525)];
    if (fallbackLanguage.TextFile.FileContent.Tables.Contains(StringResources.ReadString(17929))) {
     if (fallbackLanguage.TextFile.FileContent.Tables[StringResources.ReadString(17929)].Columns.Contains(StringResources.ReadString(191))) {
      textFile = fallbackLanguage.TextFile;
     }
    }
   }
  }
  public string GetText(int groupNumber, int textNumber) {
   return GetText(groupNumber, textNumber, StringResources.ReadString(17940));
  }
  public string GetUnitText(int groupNumber, int textNumber) {
   return GetText(groupNumber, textNumber, StringResources.ReadString(17951));
  }
  private string GetText(int groupNumber, int textNumber, string indexColumn) {
   if (languageLinkFile != null) {
    if (textFile != null) {
     // Numbers are compared as strings with each cell's ToString. The first matching row whose
     // index parses and lands in range wins; other matching rows are skipped and the scan
     // continues.
     foreach (System.Data.DataRow link in languageLinkFile.FileContent.Tables[StringResources.ReadString(17970)].Rows) {
      if (link[StringResources.ReadString(18003)].ToString() == groupNumber.ToString()) {
       if (link[StringResources.ReadString(18006)].ToString() == textNumber.ToString()) {
        int textIndex = ResourceReader.ReadInt32(11529);
        if (int.TryParse(link[indexColumn].ToString(), out textIndex)) {
         // The stored offset turns the link's index into a zero-based row; with an offset of 1, an
         // index of 5 reads row 4.
         textIndex -= ResourceReader.ReadInt32(11533);
         if (textIndex >= 0 && textFile.FileContent.Tables[StringResources.ReadString(17929)].Rows.Count > textIndex) {
          return textFile.FileContent.Tables[StringResources.ReadString(17929)].Rows[textIndex][StringResources.ReadString(191)].ToString();
         }
        }
       }
      }
     }
    }
   }
   return null;
  }
  /// <summary>
  /// Write-only; each assignment reloads the text file for the new id.
  /// </summary>
  public int LanguageId {
   set {
    languageId = value;
    LoadTextFile();
   }
  }
 }
}
