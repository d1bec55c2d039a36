// Replaces CSharpVitamins.ShortGuid: a Guid as 22 URL-safe base64 characters.
using System;

namespace CSharpVitamins
{
    public static class ShortGuid
    {
        public static string NewGuid()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
        }
    }
}
