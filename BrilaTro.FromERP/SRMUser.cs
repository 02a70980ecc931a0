/*
 * Creates supplier-portal accounts in two passes. First it inserts a Sys_SRM_User row for each
 * LANTAVIAVendor whose VenCode is not yet an account. Then it adds a Sys_SRM_UserLogOn row for every
 * user that has none. All logon rows written in one call share one random secret key and one
 * password hash derived from a fixed default password. The nested Md5 and DESEncrypt helpers
 * produce that hash, and CreateNo supplies the random seed for the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace BrilaTro.FromERP
{
    public  class SRMUser
    {
        /// <summary>
        /// Read once, when the type is first used.
        /// </summary>
        static string conStr = LANTAVIAHelper.GetConnectString();
        public static void User()
        {
            string sql = "";
            var rowId = GuId();
            // Users must be inserted first, because the logon insert below selects from
            // Sys_SRM_User; new vendors get their logon in the same call.
            sql = $@"INSERT INTO dbo.Sys_SRM_User
                                    ( F_Id ,F_Account ,F_RealName ,F_NickName ,
                                      F_RoleId ,F_IsAdministrator , F_EnabledMark ,
                                      F_CreatorTime ,F_CreatorUserId ,F_Location ,
                                      F_VenCode)
                            SELECT NEWID(),a.VenCode,a.VenName,a.VenName,
                            		'2691AB91-3010-465F-8D92-60A97425A45E',0,1,
                            		GETDATE(),'9f2ec079-7d0f-4fe2-90ab-8b09a8302aba','6000',''
                            FROM dbo.LANTAVIAVendor  a
                            Left join Sys_SRM_User b  on  a.VenCode=b.F_Account
                            where b.F_Account is null
                                ";
            try { LANTAVIAHelper.ExecuteDate(conStr, sql); } catch (Exception ex) { throw new Exception(ex.Message); }

            // Takes the middle 16 hex characters of the MD5 of a timestamp-plus-random number, in
            // lowercase.
            string UserSecretkey = Md5.md5(CreateNo(), 16).ToLower();
            // Stored password: lowercase MD5 of the default password, DES-encrypted with the
            // secret key, lowercased, then hashed again with 32-character MD5.
            string UserPassword = Md5.md5(DESEncrypt.Encrypt(Md5.md5(LANTAVIAHelper.GetConfigString()["SRMDefaultPassword"], 32).ToLower(), UserSecretkey).ToLower(), 32).ToLower();
            // Covers every user without a logon, not only the vendors added above; F_Id is reused
            // as both the logon id and the user id.
            sql = $@"INSERT INTO dbo.Sys_SRM_UserLogOn
                                    ( F_Id ,F_UserId ,F_UserPassword ,F_UserSecretkey )
                            SELECT a.F_Id,a.F_Id,'{UserPassword}','{UserSecretkey}'from Sys_SRM_User a left join Sys_SRM_UserLogOn b on a.F_Id=b.F_Id where b.F_Id is null ";
            try { LANTAVIAHelper.ExecuteDate(conStr, sql); } catch (Exception ex) { throw new Exception(ex.Message); }
        }


        public static string GuId()
        {

            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns 18 digits: a 14-digit local timestamp plus a number from 1000 to 9999. For
        /// example, a random value of 12345 gives 12345 % 9000 = 3345, plus 1000, which is 4345.
        /// </summary>
        public static string CreateNo()
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            string strRandom = (1000 + (int)(BitConverter.ToUInt32(bytes, 0) % 9000)).ToString(); //生成编号 
            string code = DateTime.Now.ToString("yyyyMMddHHmmss") + strRandom;
            return code;
        }
        public class Md5
        {


            /// <summary>
            /// The framework helper returns 32 uppercase hex characters. Code 16 keeps the
            /// characters at index 8 to 23, and any other code returns an empty string.
            /// </summary>
            public static string md5(string str, int code)
            {
                string strResult = string.Empty;

                if (code == 16) //16位MD5加密（取32位加密的9~25字符） 
                {
                    strResult = FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").Substring(8, 16);
                }
                if (code == 32) //32位加密 
                {
                    strResult = FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5");
                }
                return strResult;
            }
        }

        public class DESEncrypt
        {
            /// <summary>
            /// Used only by the one-argument overloads; User passes its own key.
            /// </summary>
            private static string DESKey = "YOUR_DES_KEY";

            /// <summary>
            /// 加密数据  
            /// </summary>
            public static string Encrypt(string Text)
            {
                return Encrypt(Text, DESKey);
            }

            /// <summary> 
            /// 加密数据 
            /// </summary> 
            public static string Encrypt(string Text, string sKey)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray;
                inputByteArray = Encoding.Default.GetBytes(Text);
                des.Key = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                StringBuilder ret = new StringBuilder();
                foreach (byte b in ms.ToArray())
                {
                    ret.AppendFormat("{0:X2}", b);
                }
                return ret.ToString();
            }


            /// <summary> 
            /// 解密数据 
            /// </summary> 
            public static string Decrypt(string Text)
            {
                // Null or empty input returns an empty string; the two-argument overload has no
                // such check.
                if (!string.IsNullOrEmpty(Text))
                {
                    return Decrypt(Text, DESKey);
                }
                else
                {
                    return "";
                }
            }

            /// <summary> 
            /// 解密数据 
            /// </summary> 
            public static string Decrypt(string Text, string sKey)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                int len;
                len = Text.Length / 2;
                byte[] inputByteArray = new byte[len];
                int x, i;
                for (x = 0; x < len; x++)
                {
                    i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                    inputByteArray[x] = (byte)i;
                }
                des.Key = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Encoding.Default.GetString(ms.ToArray());
            }
        }




    }
}
