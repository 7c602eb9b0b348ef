/*
 * Values shared by the whole process. ConfigPath is the root folder that the web service and the
 * WRS share; it ends with a path separator, because names are joined to it by concatenation.
 */
namespace Midalin.WRS.Helper
{
  public sealed class GlobalVariables
  {
    private static readonly GlobalVariables _instance=new GlobalVariables();
    private string _configPath;

    private GlobalVariables()
    {
    }

    public static GlobalVariables Instance
    {
      get { return _instance; }
    }

    public string ConfigPath
    {
      get { return _configPath; }
      set { _configPath=value; }
    }
  }
}
