// Replaces CSharpVitamins.ShortGuid: a Guid as 22 URL-safe base64 characters.
using System;

namespace CSharpVitamins
{
    public struct ShortGuid
    {
        readonly string value;

        ShortGuid(Guid guid)
        {
            value = Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
        }

        public static ShortGuid NewGuid()
        {
            return new ShortGuid(Guid.NewGuid());
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator string(ShortGuid guid)
        {
            return guid.value;
        }
    }
}
