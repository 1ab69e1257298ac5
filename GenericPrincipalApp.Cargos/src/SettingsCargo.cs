/*
 * Serializable holder for a database connection string, carried as a plain settings object.
 */
using System;

namespace GenericPrincipalApp.Cargos
{
    [Serializable]
    public class SettingsCargo
    {
        /// <summary>
        /// Starts as an empty string rather than null until a value is assigned.
        /// </summary>
        private string _dbConnStr = "";
        public string DbConnStr { get { return _dbConnStr; } set { _dbConnStr = value; } }

        public SettingsCargo()
        {
            
        }
    }
}
