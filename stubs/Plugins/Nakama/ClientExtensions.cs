// Replaces the Nakama Unity SDK's IClient.NewSocket() extension, over NakamaClient's Socket.From.
namespace Nakama
{
    public static class ClientExtensions
    {
        // Events arrive on the socket's threads, as with the SDK's default (useMainThread false).
        public static ISocket NewSocket(this IClient client)
        {
            return Socket.From(client);
        }
    }
}
