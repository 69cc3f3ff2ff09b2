/*
 * Gives each instance its own DBManager on the LabDB connection string.
 */
using System.Configuration;

namespace DataAccessLayer
{
    public class AccessDB
    {
        public DBManager dbManager = new DBManager(ConfigurationManager.ConnectionStrings["LabDB"].ConnectionString);
    }
}
