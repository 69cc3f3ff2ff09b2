/*
 * Holds helpers shared by the pages: PBKDF2 password hashing and writing one audit row. A stored
 * hash is the string salt:hash, both parts Base64, so a login check can split off the salt and
 * hash the typed password again with it for comparison.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using DataAccessLayer;

public class clsFunction
{
    public enum eResultState { RECORD_SAVED, RECORD_ALREADY_EXISTS }
    public enum eActionCategory { USER, MAINUSER, USERDEL }
    public enum eActionComment { USERCOMM, MAINUSERCOMM, USERDELCOMM }

    public static string HashPassword(string password)
    {
        byte[] salt = new byte[16];
        new RNGCryptoServiceProvider().GetBytes(salt);
        // 16 random bytes become a 24-character Base64 salt, so two calls with the same password
        // give different strings.
        return HashPassword(password, Convert.ToBase64String(salt));
    }

    public static string HashPassword(string password, string salt)
    {
        // Derives 32 bytes with PBKDF2-HMAC-SHA256 over 100000 iterations; the same password and
        // salt give the same string each time, which the login comparison depends on.
        return salt + ":" + Convert.ToBase64String(new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256).GetBytes(32));
    }

    /// <summary>
    /// Opens its own connection, fills the seven parameters of sp_tbAuditData by position and
    /// closes the connection in the finally block, even when the call throws.
    /// </summary>
    public void Insert_AuditData(int userId, string dateTime, int actionCategory, int recordId, string operation, int actionComment, string status)
    {
        AccessDB dbobj = new AccessDB();
        try
        {
            dbobj.dbManager.Open();
            dbobj.dbManager.CreateParameters(7);
            dbobj.dbManager.AddParameters(0, "@UserId", userId, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@AuditDateTime", dateTime, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@ActionCategory", actionCategory, "Input", 0);
            dbobj.dbManager.AddParameters(3, "@RecordId", recordId, "Input", 0);
            dbobj.dbManager.AddParameters(4, "@Operation", operation, "Input", 0);
            dbobj.dbManager.AddParameters(5, "@ActionComment", actionComment, "Input", 0);
            dbobj.dbManager.AddParameters(6, "@Status", status, "Input", 0);
            dbobj.dbManager.ExecuteNonQuery(CommandType.StoredProcedure, "sp_tbAuditData");
        }
        finally
        {
            dbobj.dbManager.Dispose();
        }
    }
}
