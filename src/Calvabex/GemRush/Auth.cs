using System.Security.Cryptography;
using System.Text;

namespace Calvabex.GemRush
{
      /// <summary>
      /// Passwords leave the client only as this hash; it is also what "remember me" stores.
      /// </summary>
      public static class Auth
      {
            public static string ClientHash(string password)
            {
                  byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                  return System.Convert.ToHexString(hash).ToLowerInvariant();
            }
      }
}
