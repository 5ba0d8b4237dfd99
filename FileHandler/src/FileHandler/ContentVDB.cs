using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;

namespace FileHandler
{
  public class ContentVDB
  {
    public enum Protocol
    {
      MBOOT,
      HMI,
      MBOOT_HMI,
      UNKNOWN
    }
    //Individual VDB Tags ----------------------------------------------------
    private const string DATE = "DATE";
    private const string PKGNAME = "PKGNAME";
    private const string PROTOCOL = "PROTOCOL";
    private const string ROUTE = "ROUTE";
    private const string LOADERCODE = "LOADERCODE";
    private const string LOADERADDRESS = "LOADERADDRESS";
    private const string LOADERPATH = "LOADERPATH";
    private const string LOADERKEY = "LOADERKEY";
    private const string RESETCOMMAND = "RESETCOMMAND";
    private const string RESET_TIMEOUT = "RESET_TIMEOUT";
    private const string DESCFILE = "DESCFILE";
    private const string SYNTAXVER = "SYNTAXVER";

    //Variables
    private VDBFile vdbFile;
    private List<ContentFile> files;
    private List<Component> packages;
    private List<Rule> rules;
    private List<Rule> fileRules;

    public ContentVDB(VDBFile file)
    {
      files = new List<ContentFile>();
      packages = new List<Component>();
      rules = new List<Rule>();
      fileRules = new List<Rule>();
      //Store Content File Table for later access.
      vdbFile = file;
      files = getContentFiles();
      packages = getPackages();
      rules = getRules(ConstantsBase.GetHandlerConstant(412) != 0);
      fileRules = getRules(ConstantsBase.GetHandlerConstant(416) != 0);

    }


    // Procedures and Functions.
    // -------------------------
    private List<Rule> getRules(bool FileRule)
    {
      List<Rule> Temp = new List<Rule>();

      //Check that the rule files exists.
      if (vdbFile.FileContent.Tables.Contains(ConstantsInView.GetImplConstant(1894)) == false)
        return Temp;

      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(1894)].Rows)
      {
        //Create new rule 
        Rule TempRule = new Rule(this);

        //if 'Number' column exists, then fill the rule number.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1905)))
        {
          string ProtocolName = string.Empty;
          if (FileRule)
            ProtocolName = ConstantsInView.GetImplConstant(1910);
          else
            ProtocolName = ConstantsInView.GetImplConstant(1913);
          if (Row[ConstantsInView.GetImplConstant(1905)].ToString().Contains(ProtocolName) == false)
            continue;

          int HMINumber = ConstantsBase.GetHandlerConstant(348);
          if (int.TryParse(Row[ConstantsInView.GetImplConstant(1905)].ToString().Remove(Row[ConstantsInView.GetImplConstant(1905)].ToString().IndexOf(ProtocolName), ConstantsBase.GetHandlerConstant(352)), out HMINumber) == false)
            continue;

          TempRule.Number = HMINumber;
        }

        //if 'Symbol' column exists, then fill out the symbol.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1916)))
          TempRule.Symbol = Row[ConstantsInView.GetImplConstant(1916)].ToString();

        //if 'Value' column exists, then fill out the Value.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1929)))
          TempRule.Value = Row[ConstantsInView.GetImplConstant(1929)].ToString();

        //if 'Min' column exists, then fill out the Min Value.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1940)))
          TempRule.Min = Row[ConstantsInView.GetImplConstant(1940)].ToString();

        //if 'Max' column exists, then fill out the Max Value.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1947)))
          TempRule.Max = Row[ConstantsInView.GetImplConstant(1947)].ToString();

        //if 'Message' column exists, then and out the Message.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1954)))
          TempRule.Message = Row[ConstantsInView.GetImplConstant(1954)].ToString();

        //if 'Inverse' column exists, then fill out the inverse column.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1961)))
          if (Row[ConstantsInView.GetImplConstant(1961)].ToString().Equals(ConstantsInView.GetImplConstant(1968)))
            TempRule.Inverse = ConstantsBase.GetHandlerConstant(356) != 0;

        //if 'Opional' column exists, then fill out the optional column.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1971)))
          if (Row[ConstantsInView.GetImplConstant(1971)].ToString().Equals(ConstantsInView.GetImplConstant(1968)))
            TempRule.Optional = ConstantsBase.GetHandlerConstant(360) != 0;

        //if 'Action' column exists, then fill out the action value.
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1976)))
        {
          int ActionValue = ConstantsBase.GetHandlerConstant(364);
          if (int.TryParse(Row[ConstantsInView.GetImplConstant(1976)].ToString(), out ActionValue))
            TempRule.Action = ActionValue;
        }

        Temp.Add(TempRule);

      } //EndofINPUT LOOP

      return Temp;

    }

    private List<Component> getPackages()
    {
      List<Component> Temp = new List<Component>();
      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(1989)].Rows)
      {
        Component TempPackage = new Component();
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(2010)))
        {
          TempPackage.Path = Row[ConstantsInView.GetImplConstant(2010)].ToString();
        }
        if (TempPackage.Path == "")
          continue;
        //OPTIONAL PACKAGES
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(1971)))
        {
          if (Row[ConstantsInView.GetImplConstant(1971)].ToString() == ConstantsInView.GetImplConstant(1968))
            TempPackage.Optional = ConstantsBase.GetHandlerConstant(368) != 0;
        }
        //SYMBOLS
        if (Row.Table.Columns.Contains(ConstantsInView.GetImplConstant(2019)))
          TempPackage.Selections = Row[ConstantsInView.GetImplConstant(2019)].ToString();


        Temp.Add(TempPackage);

      }

      return Temp;

    }
    //This function creates a list of ContentFiles
    private List<ContentFile> getContentFiles()
    {
      List<ContentFile> Temp = new List<ContentFile>();

      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(2038)].Rows)
      {
        Temp.Add(new ContentFile(Row));
      }

      return Temp;
    }

    public DataTable GetTable(string name)
    {
      if (vdbFile.FileContent.Tables.Contains(name) == true)
        return vdbFile.FileContent.Tables[name];
      else
        return null;
    }

    public List<Rule> GetPreLoaderFileRules()
    {
      return GetRules(ConstantsBase.GetHandlerConstant(372), ConstantsBase.GetHandlerConstant(376) != 0);
    }

    /// <summary>
    /// Returns a list of rules, that match the number property.
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public List<Rule> GetRules(int number, bool fileRule)
    {
      List<Rule> Temp = new List<Rule>();
      
      Rule currentRule = null;

      do
      {
        currentRule = GetNextLowestRule(currentRule, fileRule);
        if (currentRule != null)
        {
          if (currentRule.Number == number)
            Temp.Add(currentRule);
        }
      } while (currentRule != null);
      
      return Temp;
    }
    public List<Rule> GetRulesAfter(int number, bool fileRule)
    {
      List<Rule> Temp = new List<Rule>();

      Rule currentRule = null;

      do
      {
        currentRule = GetNextLowestRule(currentRule, fileRule);
        if (currentRule != null)
        {
          if (currentRule.Number > number)
            Temp.Add(currentRule);
        }
      } while (currentRule != null);

      return Temp;
    }
    public List<Rule> GetRulesBefore(int number, bool fileRule)
    {
      List<Rule> Temp = new List<Rule>();

      Rule currentRule = null;

      do
      {
        currentRule = GetNextLowestRule(currentRule, fileRule);
        if (currentRule != null)
        {
          if (currentRule.Number < number)
            Temp.Add(currentRule);
        }
      } while (currentRule != null);

      return Temp;
    }

    // This function orders the rules form smallest to largest using the property "Number".
    private Rule GetNextLowestRule(Rule currentRule, bool fileRule)
    {
      Rule Temp = null;
      List<Rule> usedList = null;
      if (fileRule)
        usedList = fileRules;
      else
        usedList = rules;

      if (usedList == null)
        return Temp;

      if (currentRule == null)
      {
        //Find lowest number
        foreach (Rule R in usedList)
        {
          if (Temp == null)
            Temp = R;
          if (R.Number < Temp.Number)
            Temp = R;
        }
      }
      else //there is a current rule, so find the next higher number.
      {
        bool found = ConstantsBase.GetHandlerConstant(380) != 0;
        foreach (Rule R in usedList)
        {
          if (R.Number >= currentRule.Number)
            if (found)
              return R;
          if (R == currentRule)
            found = ConstantsBase.GetHandlerConstant(384) != 0;
        }
      }

      return Temp;
    }

    private List<string> getPackageName()
    {
      List<string> List = new List<string>();
      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(2049)].Rows)
      {
        if(Row[ConstantsInView.GetImplConstant(1916)].ToString().Equals(ConstantsInView.GetImplConstant(2058)))
          List.Add(Row[ConstantsInView.GetImplConstant(1929)].ToString());
      }
      return List;
    }

    private string getStringFromKeyWord(string keyword)
    {
      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(2049)].Rows)
      {
        if(Row[ConstantsInView.GetImplConstant(1916)].ToString().Equals(keyword))
          return Row[ConstantsInView.GetImplConstant(1929)].ToString();
      }
      return string.Empty;
    }

    private List<string> getStringListFromKeyWord(string keyword)
    {
      List<string> list = new List<string>();
      foreach (System.Data.DataRow Row in vdbFile.FileContent.Tables[ConstantsInView.GetImplConstant(2049)].Rows)
      {
        if (Row[ConstantsInView.GetImplConstant(1916)].ToString().Equals(keyword))
        {
          list.Add(Row[ConstantsInView.GetImplConstant(1929)].ToString());
        }
      }
      return list;
    }
    /// <summary>
    /// Returns the Files stored in the file as a List of ContentFiles.
    /// </summary>
    public List<ContentFile> Files { get { return files; } }
    /// <summary>
    /// Returns a List of Rules, that should be checked when parsing the package.
    /// </summary>
    public List<Rule> Rules 
    { 
      get
      {
        List<Rule> Temp = new List<Rule>();
        foreach (Rule R in rules)
          Temp.Add(R);
        foreach (Rule R in fileRules)
          Temp.Add(R);
        return Temp;
      }
    }
    /// <summary>
    /// Returns a List of optional packages
    /// </summary>
    public List<Component> Packages { get { return packages; } }
    /// <summary>
    /// Returns the description files of the package
    /// </summary>
    public List<string> DescFiles { get { return getPackageName(); } }
    /// <summary>
    /// Returns the package name.
    /// </summary>
    public string PackageName { get { return getStringFromKeyWord(ContentVDB.PKGNAME); } }
    /// <summary>
    /// Returns the Syntax Version.
    /// </summary>
    public string SyntaxVer { get { return getStringFromKeyWord(ContentVDB.SYNTAXVER); } }
    /// <summary>
    /// Returns the Date of the Package
    /// </summary>
    public string Date { get { return getStringFromKeyWord(ContentVDB.DATE); } }
    public Protocol UsedProtocol
    {
      get
      {
        string protocol = getStringFromKeyWord(ContentVDB.PROTOCOL);
        if (protocol == ConstantsInView.GetImplConstant(2135))
          return Protocol.MBOOT;
        else if (protocol == ConstantsInView.GetImplConstant(2146))
          return Protocol.HMI;
        else if (protocol == ConstantsInView.GetImplConstant(2153))
          return Protocol.MBOOT_HMI;
        else
          return Protocol.UNKNOWN;
      }
    }
    /// <summary>
    /// Returns the pairing information (CH1_PORT1,CH0_PORT1)
    /// </summary>
    public string Route { get { return getStringFromKeyWord(ContentVDB.ROUTE); } }
    /// <summary>
    /// CPU code
    /// </summary>
    public List<string> LoaderCode { get { return getStringListFromKeyWord(ContentVDB.LOADERCODE); } }
    /// <summary>
    /// CPU address where loader should be loaded.
    /// </summary>
    public List<string> LoaderAddress { get { return getStringListFromKeyWord(ContentVDB.LOADERADDRESS); } }
    /// <summary>
    /// Loader file name (ex. loader.bin)
    /// </summary>
    public List<string> LoaderPath { get { return getStringListFromKeyWord(ContentVDB.LOADERPATH); } }
    /// <summary>
    /// Path to the Loader information.
    /// </summary>
    public List<string> LoaderKey { get { return getStringListFromKeyWord(ContentVDB.LOADERKEY); } }
    /// <summary>
    /// Reset Command
    /// </summary>
    public string ResetCommand { get { return getStringFromKeyWord(ContentVDB.RESETCOMMAND); } }
    /// <summary>
    /// Reset Timeout value (in seconds)
    /// </summary>
    public uint? ResetTimeout 
    { 
      get 
      { 
        uint TimeOut = (uint)ConstantsBase.GetHandlerConstant(404);
        if (uint.TryParse(getStringFromKeyWord(ContentVDB.RESET_TIMEOUT), out TimeOut))
        {
          return TimeOut;
        }
        else
        {
          return null;
        }
      } 
    }

    public static string GetStringFromList(List<string> list, int index)
    {
      if (list == null)
        return string.Empty;

      if (list.Count == 0)
        return string.Empty;

      if (list.Count > index)
      {
        return list[index];
      }
      else 
      {
        return list[list.Count - ConstantsBase.GetHandlerConstant(408)];
      }
    }

  }
  //************************ --------- ************************ END OF CONTENT VDB CLASS
  //////////////////////////////////////////////////////////////
  // This structure holds ContentFile information
  public class ContentFile
  {
    private System.Data.DataRow row;

    public ContentFile(System.Data.DataRow row) 
    {
      this.row = row;
    }

    private string getStringFromKey(string column)
    {
      if(row.Table.Columns.Contains(column))
        return this.row[column].ToString();
      return string.Empty;
    }

    public string Name { get { return getStringFromKey(ConstantsInView.GetImplConstant(2323)); } }
    public string Path { get { return getStringFromKey(ConstantsInView.GetImplConstant(2010)); } }
    public string Attrib { get { return getStringFromKey(ConstantsInView.GetImplConstant(2340)); } }

    public string Key { get { return getStringFromKey(ConstantsInView.GetImplConstant(2353)); } }
    public string PreHook { get { return getStringFromKey(ConstantsInView.GetImplConstant(2360)); } }
    public string Action { get { return getStringFromKey(ConstantsInView.GetImplConstant(1976)); } }
    public string PostHook { get { return getStringFromKey(ConstantsInView.GetImplConstant(2375)); } }
  
  }
  //////////////////////////////////////////////////////////////
  // This structure holds rule information for the package
  public class Rule
  {
    public int Number;
    public string Symbol;
    public string Value;
    public string Min;
    public string Max;
    public bool Inverse;
    public bool Optional;
    public int Action;
    public string Message;
    //Returns the the value that was found in the archive
    public string ResultValue;
    public bool Result;

    private ContentVDB parent;

    public Rule(ContentVDB parent)
    {
      this.Parent = parent;
      //default values
      Number = ConstantsBase.GetHandlerConstant(420);
      Symbol = string.Empty;
      Value = string.Empty;
      Min = string.Empty;
      Max = string.Empty;
      Inverse = ConstantsBase.GetHandlerConstant(424) != 0;
      Optional = ConstantsBase.GetHandlerConstant(428) != 0;
      Action = ConstantsBase.GetHandlerConstant(432);
      Message = string.Empty;
      ResultValue = string.Empty;
      Result = ConstantsBase.GetHandlerConstant(436) != 0;
    }

    public ContentVDB Parent { get { return this.parent; } set { this.parent = value; } }
  }
  //////////////////////////////////////////////////////////////
  // This structure holds Component information
  public class Component
  {
    public string Path;
    public bool Optional;
    public string Selections;

    public Component()
    {
      Path = string.Empty;
      Optional = ConstantsBase.GetHandlerConstant(440) != 0;
      Selections = string.Empty;
    }
  }
  //////////////////////////////////////////////////////////////
}
