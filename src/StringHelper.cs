using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using BelvoTor;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

public static class StringHelper
{
    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 input.
    /// </summary>
    public static string QuickHash(string input)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(input);
        byte[] hashBytes = SHA256.HashData(inputBytes);
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>
    /// Same digest as QuickHash but in lowercase hex, so the two outputs differ for the same input.
    /// </summary>
    public static string ComputeSha256Hash(string rawData)
    {
        // Create a SHA256 hash from string   
        using (SHA256 sha256Hash = SHA256.Create())
        {
            // Convert the input string to a byte array and compute the hash.  
            byte[] hashBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

            // Convert byte array to a string   
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                builder.Append(hashBytes[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
