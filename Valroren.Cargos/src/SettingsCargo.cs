using System;

namespace Valroren.Cargos
{
  [Serializable]
  public class SettingsCargo
  {
    public string DbConnStr { get => _dbConnStr; set => _dbConnStr = value; }
    /// <summary>
    /// Starts as an empty string, so DbConnStr reads non-null until assigned.
    /// </summary>
    private string _dbConnStr = "";
  }
}
