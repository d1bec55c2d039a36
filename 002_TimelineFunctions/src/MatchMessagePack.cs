/*
 * Pairs a message type with its already-serialized bytes, so that a stored message can be replayed
 * through the normal receive handler.
 */
using MessagePack;

[MessagePackObject]
public class MatchMessagePack
{
    [Key(0)] public MatchMessageType opCode;
    [Key(1)] public byte[] message;

    public MatchMessagePack(MatchMessageType opCode, byte[] message)
    {
        this.opCode = opCode;
        this.message = message;
    }
}
